using Microsoft.Win32;
using SystemInterface.Microsoft.Win32;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    /// <summary>
    /// Wrapper for a registry key opened by the RegistryWrapper. The key is null when OpenSubKey
    /// found no key, so callers ask HasRegistryKeyInstance before they use it.
    /// </summary>
    public class SolrovioRegistryKeyWrap : IRegistryKey
    {
        /// <summary>
        /// RegistryKey instance, null for a missing key.
        /// </summary>
        readonly RegistryKey _instance;

        public SolrovioRegistryKeyWrap(RegistryKey instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// True when a registry key is behind this wrapper.
        /// </summary>
        public bool HasRegistryKeyInstance()
        {
            return _instance != null;
        }

        public object GetValue(string name)
        {
            return _instance.GetValue(name);
        }

        public void DeleteValue(string name)
        {
            _instance.DeleteValue(name);
        }

        public void Dispose()
        {
            _instance?.Dispose();
        }

        /// <summary>
        /// The key's full name, for log lines.
        /// </summary>
        public override string ToString()
        {
            return _instance?.Name ?? string.Empty;
        }
    }
}
