using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The jobs share fixed registry keys and temp files, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solrovio.Setup.CustomActions.Tests
{
    /// <summary>
    /// Gives each test a folder of its own for its input and removes, when the test ends, the
    /// registry keys and temp files it made.
    /// </summary>
    public abstract class CustomActionTestBase : IDisposable
    {
        protected const string Bms = @"SOFTWARE\solrovio software AG\BMS";
        protected const string Bms32 = @"SOFTWARE\WOW6432Node\solrovio software AG\BMS";

        readonly List<string> _keys = new List<string>();
        readonly List<string> _temps = new List<string>();

        protected CustomActionTestBase()
        {
            Work = Path.Combine(Path.GetTempPath(), "CustomActionTest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Work);
            _temps.Add(Work);
        }

        /// <summary>
        /// The test's own input folder.
        /// </summary>
        protected string Work { get; }

        /// <summary>
        /// Marks an HKEY_LOCAL_MACHINE key that the test or the action may create: the topmost
        /// key of its path missing now is deleted when the test ends.
        /// </summary>
        protected void OwnKey(string path)
        {
            var parts = path.Split('\\');
            for (var i = 1; i <= parts.Length; i++)
            {
                var part = string.Join("\\", parts, 0, i);
                using (var key = Registry.LocalMachine.OpenSubKey(part))
                {
                    if (key == null)
                    {
                        _keys.Add(part);
                        return;
                    }
                }
            }
        }

        protected void SetValues(string path, params string[] namesAndValues)
        {
            OwnKey(path);
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + path, namesAndValues[i], namesAndValues[i + 1]);
            }
        }

        protected static object GetValue(string path, string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key?.GetValue(name);
            }
        }

        /// <summary>
        /// A file or folder in the temp folder that the action writes: removed now and when the
        /// test ends.
        /// </summary>
        protected string OwnTemp(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            Delete(path);
            _temps.Add(path);
            return path;
        }

        protected string WriteFile(string relativePath, string contents)
        {
            var path = Path.Combine(Work, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, contents);
            return path;
        }

        public void Dispose()
        {
            _keys.ForEach(key => Registry.LocalMachine.DeleteSubKeyTree(key, false));
            _temps.ForEach(Delete);
        }

        static void Delete(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            File.Delete(path);
        }
    }
}
