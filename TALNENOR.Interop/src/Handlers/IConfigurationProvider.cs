using System.Threading.Tasks;

namespace TALNENOR.Interop.Handlers
{
    /// <summary>
    /// Interface to implement for loading config of App
    /// </summary>
    public interface IConfigurationProvider
    {
        /// <summary>
        /// Load config.
        /// </summary>
        /// <returns>True if it successfully loaded or false in any other case.</returns>
        Task<bool> Load();

        /// <summary>
        /// Gets bool.
        /// </summary>
        /// <param name="key">Key for config</param>
        /// <returns>Value bool</returns>
        bool GetBool(string key);

        /// <summary>
        /// Gets double.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value double</returns>
        double GetDouble(string key);

        /// <summary>
        /// Gets long.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value long</returns>
        long GetLong(string key);

        /// <summary>
        /// Gets String.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value string</returns>
        string GetString(string key);
    }
}
