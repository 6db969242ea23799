// Stand-in for the SystemWrapper library: the SystemInterface interfaces handed on to
// System.IO, System.Environment and System.Diagnostics.Process.
using System;
using System.Diagnostics;
using System.IO;
using SystemInterface;
using SystemInterface.Diagnostics;
using SystemInterface.IO;

namespace SystemWrapper
{
    public class EnvironmentWrap : IEnvironment
    {
        public bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;
        public string NewLine => Environment.NewLine;
    }
}

namespace SystemWrapper.IO
{
    public class FileWrap : IFile
    {
        public bool Exists(string path) => File.Exists(path);
        public void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);
        public string[] ReadAllLines(string path) => File.ReadAllLines(path);
        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
        public void Delete(string path) => File.Delete(path);
    }

    public class DirectoryWrap : IDirectory
    {
        public bool Exists(string path) => Directory.Exists(path);
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
        public string[] GetFiles(string path) => Directory.GetFiles(path);
        public string[] GetDirectories(string path) => Directory.GetDirectories(path);
    }

    public class PathWrap : IPath
    {
        public string GetDirectoryName(string path) => Path.GetDirectoryName(path);
        public string GetFileName(string path) => Path.GetFileName(path);
        public string GetExtension(string path) => Path.GetExtension(path);
        public string GetTempPath() => Path.GetTempPath();
    }
}

namespace SystemWrapper.Diagnostics
{
    public class ProcessStartInfoWrap : IProcessStartInfo
    {
        public ProcessStartInfoWrap(string fileName, string arguments)
        {
            // Without shell execute the program is looked up on PATH, where Windows finds its own
            // tools too; with shell execute Mono looks only in the working directory.
            ProcessStartInfoInstance = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false };
        }

        public ProcessStartInfo ProcessStartInfoInstance { get; }
    }

    public class ProcessWrap : IProcess
    {
        readonly Process _instance = new Process();

        public IProcessStartInfo StartInfo
        {
            set => _instance.StartInfo = value.ProcessStartInfoInstance;
        }

        public int ExitCode => _instance.ExitCode;
        public bool Start() => _instance.Start();
        public void WaitForExit() => _instance.WaitForExit();
    }
}
