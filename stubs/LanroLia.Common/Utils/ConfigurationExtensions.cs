// Stand-in for the LanroLia platform framework: typed reading of configuration sections.
using Microsoft.Extensions.Configuration;

namespace LanroLia.Utils.Extensions
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Binds the section at <paramref name="key"/> to a new <typeparamref name="T"/>; default when the section is missing.
        /// </summary>
        public static T GetObject<T>(this IConfiguration configuration, string key)
        {
            return configuration.GetSection(key).Get<T>();
        }
    }
}
