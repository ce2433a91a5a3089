using System;
using System.Collections.Generic;

// Stand-in for Windows' regedit.exe: imports (regedit [/s] file.reg) and exports
// (regedit [/s] /e file.reg KEY) registry files in the .reg text format ("Windows Registry Editor
// Version 5.00"; [KEY] and [-KEY] lines; "name"="text", "name"=dword:hex, "name"=-, @ for the
// default value). Exit code 0 on success, 1 when an exported key does not exist or a file cannot
// be read (regedit then writes no file).
namespace Regedit
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool export = false;
            var rest = new List<string>();
            foreach (var arg in args)
            {
                if (arg.Equals("/s", StringComparison.OrdinalIgnoreCase) || arg.Equals("-s", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (arg.Equals("/e", StringComparison.OrdinalIgnoreCase) || arg.Equals("-e", StringComparison.OrdinalIgnoreCase))
                {
                    export = true;
                    continue;
                }
                rest.Add(arg.Trim('"'));
            }

            try
            {
                if (export)
                    return rest.Count == 2 ? RegFile.Export(rest[0], rest[1]) : 1;
                foreach (var file in rest)
                    RegFile.Import(file);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("regedit: " + e.Message);
                return 1;
            }
        }
    }
}
