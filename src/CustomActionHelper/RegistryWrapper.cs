using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using SystemInterface.Microsoft.Win32;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    /// <summary>
    /// Wrapper for Windows Registry manipulation operations.
    /// </summary>
    public class RegistryWrapper : IRegistryWrapper
    {
        public IRegistryKey OpenLocalMachineSubKey(string name, bool writable)
        {
            // Uses the registry view of the running process, so a 32-bit process is redirected to
            // the WOW6432Node branch. OpenSubKey returns null for a missing key, which the wrapper
            // then holds.
            return new SolrovioRegistryKeyWrap(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(name, writable));
        }

        public IRegistryKey OpenLocalMachineSubKey64(string name, bool writable)
        {
            // Forces the 64-bit view whatever the bitness of the process.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // The key stays open in the returned wrapper; disposing the wrapper closes it.
                return new SolrovioRegistryKeyWrap(hklm.OpenSubKey(name, writable));
            }
        }

        [SuppressMessage("ReSharper", "NotAccessedVariable")]
        public bool RegistryKeyExist64(string name)
        {
            // The direct cast assumes OpenLocalMachineSubKey64 always returns an
            // SolrovioRegistryKeyWrap.
            using (var reg = (SolrovioRegistryKeyWrap) OpenLocalMachineSubKey64(name, false))
            {
                    // Existence is judged only by whether OpenSubKey returned a key.
                    return reg.HasRegistryKeyInstance();
            }
        }

        public void DeleteValue(IRegistryKey key, string value)
        {
            key.DeleteValue(value);
        }

        public void SetValue(string keyName, string regKey, string regKeyValue)
        {
            // keyName must start with a root name such as HKEY_LOCAL_MACHINE; the static
            // Registry.SetValue creates the key when it is missing and stores the value as a
            // string.
            Microsoft.Win32.Registry.SetValue(keyName, regKey, regKeyValue);
        }

        public void SetValueWithType64(string keyName, string regKey, object regKeyValue, RegistryValueKind registryKeyType)
        {
            // Unlike SetValue, this does not create the key: a missing key gives a null key and a
            // NullReferenceException on the next line.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = hklm.OpenSubKey(keyName, true))
            {
                key.SetValue(regKey, regKeyValue, registryKeyType);
            }
        }

        public bool ValueExists(IRegistryKey key, string valueName)
        {
            // A value that is present but empty still counts as existing; only a missing value
            // returns null.
            if (key.GetValue(valueName) == null)
                return false;

            return true;
        }

        public string GetValue(IRegistryKey key, string valueName)
        {
            // The direct cast throws InvalidCastException for values that are not strings, such as
            // DWORD or multi-string values.
            return (string) key.GetValue(valueName);
        }

        public void CreateLocalMachineSubKey(string subkey)
        {
            // CreateSubKey opens the key when it already exists, so repeated calls are harmless.
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(subkey)?.Dispose();
        }

        public void CreateLocalMachineSubKey64(string subkey)
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                hklm.CreateSubKey(subkey)?.Dispose();
            }
        }
    }

    /// <summary>
    /// Wrapper for Windows Registry manipulation operations.
    /// </summary>
    public interface IRegistryWrapper
    {
        /// <summary>
        /// Deletes the value from HKEY_LOCAL_MACHINE\name
        /// </summary>
        /// <param name="key">Hklm-Key</param>
        /// <param name="value">Value in Key</param>
        void DeleteValue(IRegistryKey key, string value);

        /// <summary>
        /// Opens the specified key.
        /// </summary>
        /// <param name="name">Path in HKEY_LOCAL_MACHINE-Tree</param>
        /// <param name="writable">Is key writable?</param>
        /// <returns></returns>
        IRegistryKey OpenLocalMachineSubKey(string name, bool writable);

        /// <summary>
        /// Same as OpenLocalMachineSubKey but always in the 64-bit registry view.
        /// </summary>
        IRegistryKey OpenLocalMachineSubKey64(string name, bool writable);

        void SetValue(string keyPath, string regKey, string regKeyValue);
        void SetValueWithType64(string keyPath, string regKey, object regKeyValue, RegistryValueKind regKeyType);

        bool ValueExists(IRegistryKey key, string valueName);

        string GetValue(IRegistryKey key, string valueName);

        void CreateLocalMachineSubKey(string subkey);

        void CreateLocalMachineSubKey64(string subkey);
        /// <summary>
        /// True when the key exists under HKEY_LOCAL_MACHINE in the 64-bit view.
        /// </summary>
        bool RegistryKeyExist64(string name);
    }
}
