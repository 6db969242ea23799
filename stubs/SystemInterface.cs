// Stand-in for the SystemInterface library: interfaces over the file system, the environment,
// processes and registry keys, so that each can be swapped for a test double. Only the members
// the custom actions call; SystemWrapper.cs holds the classes that hand them on to .NET.
using System;
using System.Diagnostics;

namespace SystemInterface
{
    public interface IEnvironment
    {
        bool Is64BitOperatingSystem { get; }
        string NewLine { get; }
    }
}

namespace SystemInterface.IO
{
    public interface IFile
    {
        bool Exists(string path);
        void Copy(string sourceFileName, string destFileName, bool overwrite);
        string[] ReadAllLines(string path);
        void WriteAllText(string path, string contents);
        void Delete(string path);
    }

    public interface IDirectory
    {
        bool Exists(string path);
        void CreateDirectory(string path);
        string[] GetFiles(string path);
        string[] GetDirectories(string path);
    }

    public interface IPath
    {
        string GetDirectoryName(string path);
        string GetFileName(string path);
        string GetExtension(string path);
        string GetTempPath();
    }
}

namespace SystemInterface.Diagnostics
{
    public interface IProcessStartInfo
    {
        /// <summary>
        /// The start info handed to the process.
        /// </summary>
        ProcessStartInfo ProcessStartInfoInstance { get; }
    }

    public interface IProcess
    {
        IProcessStartInfo StartInfo { set; }
        int ExitCode { get; }
        bool Start();
        void WaitForExit();
    }
}

namespace SystemInterface.Microsoft.Win32
{
    public interface IRegistryKey : IDisposable
    {
        object GetValue(string name);
        void DeleteValue(string name);
    }
}
