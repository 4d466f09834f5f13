// Stand-in for the LanroLia platform framework: result of a platform operation or command.
using System;
using LanroLia.DTO;

namespace LanroLia.Common.DTO
{
    /// <summary>
    /// Result of an operation: success with a value, or failure with a message.
    /// </summary>
    [Serializable]
    public class DtoOperationResult : DtoBase
    {
        private object _result;

        /// <summary>
        /// True when the operation succeeded.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Failure message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Value of a successful operation.
        /// </summary>
        public object GetResult()
        {
            return _result;
        }

        public static DtoOperationResult Complete<T>(T value)
        {
            return new DtoOperationResult { IsSuccess = true, _result = value };
        }

        public static DtoOperationResult Complete(string value)
        {
            return Complete<string>(value);
        }

        public static DtoOperationResult Failed(Exception exception)
        {
            return new DtoOperationResult { IsSuccess = false, Message = exception?.Message };
        }
    }
}
