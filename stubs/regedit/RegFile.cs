using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

// Stand-in for the .reg file handling of Windows' regedit.exe: reading and writing the registry
// text format on the runtime's registry.
namespace Regedit
{
    public static class RegFile
    {
        private const string Header = "Windows Registry Editor Version 5.00";

        public static void Import(string path)
        {
            RegistryKey current = null;
            try
            {
                foreach (var raw in File.ReadAllLines(path))
                {
                    var line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith(";") || line == Header || line == "REGEDIT4")
                        continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        if (current != null)
                            current.Dispose();
                        current = null;
                        var name = line.Substring(1, line.Length - 2);
                        if (name.StartsWith("-"))
                        {
                            string subKey;
                            var root = Root(name.Substring(1), out subKey);
                            root.DeleteSubKeyTree(subKey, false);
                        }
                        else
                        {
                            string subKey;
                            var root = Root(name, out subKey);
                            current = root.CreateSubKey(subKey);
                        }
                        continue;
                    }
                    if (current == null)
                        continue;
                    SetValue(current, line);
                }
            }
            finally
            {
                if (current != null)
                    current.Dispose();
            }
        }

        public static int Export(string path, string keyName)
        {
            string subKey;
            var root = Root(keyName, out subKey);
            using (var key = root.OpenSubKey(subKey))
            {
                if (key == null)
                    return 1;
                var text = new StringBuilder();
                text.Append(Header).Append("\r\n\r\n");
                Write(text, keyName.TrimEnd('\\'), key);
                File.WriteAllText(path, text.ToString(), Encoding.Unicode);
                return 0;
            }
        }

        private static void Write(StringBuilder text, string name, RegistryKey key)
        {
            text.Append('[').Append(name).Append("]\r\n");
            // Values in name order (the runtime's registry may not keep the order they were set in).
            var valueNames = key.GetValueNames();
            Array.Sort(valueNames, StringComparer.OrdinalIgnoreCase);
            foreach (var valueName in valueNames)
            {
                var value = key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                text.Append(valueName.Length == 0 ? "@" : Quote(valueName)).Append('=');
                // Values other than dwords are written here as the quoted text of
                // Convert.ToString, whereas regedit writes binary, expandable and multi-string
                // values as hex data.
                if (value is int)
                    text.Append("dword:").Append(((int)value).ToString("x8", CultureInfo.InvariantCulture));
                else
                    text.Append(Quote(Convert.ToString(value, CultureInfo.InvariantCulture)));
                text.Append("\r\n");
            }
            text.Append("\r\n");
            foreach (var child in key.GetSubKeyNames())
            {
                using (var sub = key.OpenSubKey(child))
                    Write(text, name + "\\" + child, sub);
            }
        }

        private static void SetValue(RegistryKey key, string line)
        {
            int i = 0;
            string name;
            if (line[0] == '@')
            {
                name = "";
                i = 1;
            }
            else
            {
                name = ReadQuoted(line, ref i);
            }
            if (i >= line.Length || line[i] != '=')
                return;
            var data = line.Substring(i + 1);
            // Data in any other form, such as hex: or hex(2): values, is skipped without error in
            // this stub, whereas regedit imports those types.
            if (data == "-")
                key.DeleteValue(name, false);
            else if (data.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
                key.SetValue(name, int.Parse(data.Substring(6), NumberStyles.HexNumber, CultureInfo.InvariantCulture), RegistryValueKind.DWord);
            else if (data.StartsWith("\""))
            {
                int j = 0;
                key.SetValue(name, ReadQuoted(data, ref j), RegistryValueKind.String);
            }
        }

        private static string ReadQuoted(string text, ref int i)
        {
            var result = new StringBuilder();
            i++; // opening quote
            while (i < text.Length && text[i] != '"')
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                    i++;
                result.Append(text[i]);
                i++;
            }
            i++; // closing quote
            return result.ToString();
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static RegistryKey Root(string name, out string subKey)
        {
            var i = name.IndexOf('\\');
            var hive = i < 0 ? name : name.Substring(0, i);
            subKey = i < 0 ? "" : name.Substring(i + 1).TrimEnd('\\');
            // Only these four hives are known here; regedit also accepts HKEY_CURRENT_CONFIG,
            // which this stub rejects as unknown.
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return Registry.LocalMachine;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return Registry.ClassesRoot;
                case "HKEY_USERS":
                case "HKU":
                    return Registry.Users;
                default:
                    throw new ArgumentException("Unknown registry hive: " + hive);
            }
        }
    }
}
