// Stand-in for Windows' regedit.exe: "regedit /s file.reg" imports a .reg file into the
// registry. The file starts with the header line, then "[HKEY_...]" key lines, each followed by
// "name"="value" string values in which a backslash escapes the next character. Exits 0 on
// success, 1 when the file is missing or is not a registry file.
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        var path = args.Length > 0 ? args[args.Length - 1] : null;
        if (path == null || !File.Exists(path))
        {
            Console.Error.WriteLine("regedit: can't find the file " + path);
            return 1;
        }

        var lines = File.ReadAllLines(path);
        if (lines.Length == 0 || lines[0].Trim() != "Windows Registry Editor Version 5.00")
        {
            Console.Error.WriteLine("regedit: not a registry file: " + path);
            return 1;
        }

        string key = null;
        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                key = line.Substring(1, line.Length - 2);
                continue;
            }

            var separator = line.IndexOf("\"=\"", StringComparison.Ordinal);
            if (key == null || !line.StartsWith("\"") || !line.EndsWith("\"") || separator < 0)
            {
                continue;
            }

            var value = new StringBuilder();
            for (var i = separator + 3; i < line.Length - 1; i++)
            {
                var c = line[i];
                if (c == '\\' && i + 1 < line.Length - 1)
                {
                    c = line[++i];
                }

                value.Append(c);
            }

            // SetValue creates the key when it is missing.
            Registry.SetValue(key, line.Substring(1, separator - 1), value.ToString());
        }

        return 0;
    }
}
