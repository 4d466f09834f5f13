// Stand-in for the LanroLia platform framework: text helpers.
namespace LanroLia.Utils
{
    public static class TextHelper
    {
        /// <summary>
        /// Removes every carriage return and line feed.
        /// </summary>
        public static string RemoveAllRN(string text)
        {
            return text?.Replace("\r", "").Replace("\n", "");
        }
    }
}
