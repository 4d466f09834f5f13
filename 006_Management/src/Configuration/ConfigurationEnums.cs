using System.Xml.Serialization;

namespace LanroLia.PerformanceManagement.Configuration
{
    /// <summary>
    /// Boolean as the data collector set XML writes it.
    /// </summary>
    public enum ECfgBoolean
    {
        [XmlEnum("0")] No = 0,
        /// <summary>
        /// True is written as "-1", not "1"; the serializer rejects any text not listed.
        /// </summary>
        [XmlEnum("-1")] Yes = -1
    }

    public enum EDataCollectorType
    {
        [XmlEnum("0")] PerformanceCounter = 0
    }

    /// <summary>
    /// How the names of log files and folders are decorated.
    /// </summary>
    public enum EAutoPathFormat
    {
        /// <summary>
        /// Has no XmlEnum, so it is written by its name.
        /// </summary>
        None = 0
    }

    public enum EDataCollectorSetStatus
    {
        [XmlEnum("0")] Stopped = 0,
        [XmlEnum("1")] Running = 1
    }

    public enum EResourcePolicy
    {
        [XmlEnum("0")] DeleteLargest = 0
    }
}
