/*
 * Serves IWshShortcut calls through a remoting proxy, keeping the three values in a dictionary
 * that the constructor seeds and fills from an existing file, and that Save writes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;

// Stand-in for the WshShortcut COM object. A COM object answers a cast by the interface's IID, so
// the caller's embedded copy of IWshShortcut (any assembly, same GUID) works: the object is a
// transparent proxy that accepts that IID and serves its members by name.
// The file is written as a small text file (section [Shortcut], keys TargetPath, Description,
// IconLocation), not as a binary Windows .lnk.
namespace IWshRuntimeLibrary
{
    internal sealed class WshShortcutObject : RealProxy, IRemotingTypeInfo
    {
        private static readonly Guid IWshShortcutIid = new Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B");
        private static readonly string[] Keys = { "TargetPath", "Description", "IconLocation" };

        private readonly string _fullName;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public WshShortcutObject(string path)
            : base(typeof(MarshalByRefObject))
        {
            _fullName = Path.GetFullPath(path);
            foreach (var key in Keys)
            {
                _values[key] = string.Empty;
            }
            if (File.Exists(_fullName))
            {
                Load();
            }
        }

        public string TypeName
        {
            get { return "IWshShortcut"; }
            set { }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface && fromType.GUID == IWshShortcutIid;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            try
            {
                return new ReturnMessage(Call(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        private object Call(string name, object[] args)
        {
            if (name == "get_FullName")
            {
                return _fullName;
            }
            if (name == "Save")
            {
                Save();
                return null;
            }
            if (name.StartsWith("get_", StringComparison.Ordinal) && _values.ContainsKey(name.Substring(4)))
            {
                return _values[name.Substring(4)];
            }
            if (name.StartsWith("set_", StringComparison.Ordinal) && _values.ContainsKey(name.Substring(4)))
            {
                _values[name.Substring(4)] = (string)args[0] ?? string.Empty;
                return null;
            }
            // The COM shortcut also has Arguments, WorkingDirectory, WindowStyle and Hotkey, but
            // this stub throws MissingMethodException for those.
            throw new MissingMethodException("IWshShortcut", name);
        }

        private void Save()
        {
            var text = new StringBuilder("[Shortcut]").Append(Environment.NewLine);
            foreach (var key in Keys)
            {
                text.Append(key).Append('=').Append(_values[key]).Append(Environment.NewLine);
            }
            File.WriteAllText(_fullName, text.ToString());
        }

        private void Load()
        {
            foreach (var line in File.ReadAllLines(_fullName))
            {
                var index = line.IndexOf('=');
                if (index > 0 && _values.ContainsKey(line.Substring(0, index)))
                {
                    _values[line.Substring(0, index)] = line.Substring(index + 1);
                }
            }
        }
    }
}
