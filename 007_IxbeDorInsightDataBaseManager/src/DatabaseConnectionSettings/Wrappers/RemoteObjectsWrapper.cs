/*
 * Carries commands and their results between two instances of a derived wrapper over a .NET
 * Remoting bridge service, keeping ADO.NET objects on the side that created them and passing only
 * integer IDs for them. The calling side writes a command code, an argument count and tagged
 * arguments into one byte array in SendCommand and hands it to IBridgeService.DBWrapperMethod. The
 * receiving side decodes it in OnCommand(byte[]), runs the derived OnCommand and encodes the
 * result the same way. Each side keeps its own ID-to-object registry in _objects, filled by New
 * and searched by Find and DeserializeObject, so an ID that crosses back resolves to the object or
 * proxy already held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Ixbedor.Insight.BridgeService.Common;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using log4net;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    public abstract class RemoteObjectsWrapper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RemoteObjectsWrapper));
        /// <summary>
        /// This is the ID-to-object registry. Every access locks on the dictionary itself, because
        /// commands and registrations can arrive on different threads.
        /// </summary>
        private readonly Dictionary<int, object> _objects = new Dictionary<int, object>();
        /// <summary>
        /// Holds the last issued ID. It is only incremented, so the first ID issued is 1.
        /// </summary>
        private int _objectID;
        /// <summary>
        /// This is the remoting proxy; it stays null when the instance is the server part.
        /// </summary>
        private IBridgeService _service;


        public RemoteObjectsWrapper(bool isServerPart)
        {
            if (!isServerPart)
            {
                try
                {
                    // Any failure here, such as a missing settings service or a malformed URI, is
                    // caught below and rethrown as one ApplicationException.
                    var settings = GlobalServiceProvider.GetService<ISettingsManager>();
                    var uri = settings.GetSetting("BridgeServiceURI");
                    if (string.IsNullOrEmpty(uri))
                    {
                        uri = "tcp://127.0.0.1:15870/IBridgeService.rem";
                    }


                    var url = new Uri(uri, System.UriKind.Absolute);
                    var port = url.Port;
                    if (port == 15870)
                        uri = uri.Replace(port.ToString(), GetBridgeServicePort(settings).ToString());

                    // Activator.GetObject only builds a transparent proxy for the URI; the first
                    // real call reaches the service through DBWrapperMethod.
                    _service = (IBridgeService)Activator.GetObject(
                        typeof(IBridgeService),
                        uri);
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Failed to connect to 32bit service", e);
                }
            }
        }

        /// <summary>
        /// Port the bridge service listens on: setting BridgeServicePort, 15870 when absent, and
        /// 15870 is moved to 15560. The service and this client both take their port from here.
        /// </summary>
        public static int GetBridgeServicePort(ISettingsManager settings)
        {
            string port = settings.GetSetting("BridgeServicePort");
            // Only a missing setting falls back to 15870. An empty or non-numeric value makes
            // int.Parse throw FormatException.
            int actualPort = port == null ? 15870 : int.Parse(port);
            if (actualPort == 15870)
                actualPort = 15560;
            return actualPort;
        }

        /// <summary>
        /// The wire layout is the command as an int, the argument count as an int, and then each
        /// argument as written by SerializeObject. The reply is a single tagged value.
        /// </summary>
        public object SendCommand(EWrapperCommand command, params object[] args)
        {
            using (var ms = new MemoryStream())
            {
                using (var wr = new BinaryWriter(ms))
                {
                    wr.Write((int)command);
                    wr.Write(args.Length);
                    var bf = new BinaryFormatter();
                    foreach (object arg in args)
                    {
                        SerializeObject(arg, ms, wr, bf);
                    }
                }
                // GetBuffer can return trailing unused capacity past the written bytes. The
                // receiver reads exactly the count it was given, so that tail is never read.
                var reply = SendCommand(ms.GetBuffer());
                return DeserializeObject(reply);
            }
        }

        private byte[] SerializeObject(object obj)
        {
            using (var ms = new MemoryStream())
            {
                using (var wr = new BinaryWriter(ms))
                {
                    var bf = new BinaryFormatter();
                    SerializeObject(obj, ms, wr, bf);
                    return ms.GetBuffer();
                }
            }
        }

        /// <summary>
        /// Replies are read with a plain BinaryFormatter; ValueTypesBinder applies only to incoming
        /// commands.
        /// </summary>
        private object DeserializeObject(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                using (var br = new BinaryReader(ms))
                {
                    var bf = new BinaryFormatter();
                    return DeserializeObject(ms, br, bf);
                }
            }
        }

        /// <summary>
        /// Each value starts with an int tag. Null has nothing after the tag, a wrapped object is
        /// followed by its type and ID, and any other value is followed by its BinaryFormatter
        /// payload in the same stream.
        /// </summary>
        private void SerializeObject(object objectToSerialize, MemoryStream ms, BinaryWriter wr, BinaryFormatter bf)
        {
            if (objectToSerialize == null)
            {
                wr.Write((int)EWrapperDataType.Null);
                return;
            }
            // A wrapped object, including the SSWOWithRealObject that New returns, is sent as its
            // type and ID only, never as the object itself.
            var wo = objectToSerialize as ServerSideWrappedObject;
            if (wo != null)
            {
                wr.Write((int)EWrapperDataType.WrappedObject);
                wr.Write((int)wo.Type);
                wr.Write(wo.ID);
            }
            else
            {
                wr.Write((int)EWrapperDataType.BasicType);
                bf.Serialize(ms, objectToSerialize);
            }
        }

        private object DeserializeObject(MemoryStream ms, BinaryReader br, BinaryFormatter bf)
        {
            var type = (EWrapperDataType)br.ReadInt32();
            switch (type)
            {
                case EWrapperDataType.Null:
                    return null;
                case EWrapperDataType.BasicType:
                    // The BinaryReader and the formatter share the stream position, so values must
                    // be read in exactly the order they were written.
                    return bf.Deserialize(ms);
                case EWrapperDataType.WrappedObject:
                    var objectType = (EWrappedObjectType)br.ReadInt32();
                    var id = br.ReadInt32();
                    lock (_objects)
                    {
                        object existing;
                        // An ID already registered on this side resolves to the object held there.
                        // On the receiving side that is the real ADO.NET object; on the calling
                        // side it is the proxy registered through New(WrappedObject).
                        if (_objects.TryGetValue(id, out existing))
                            return existing;
                        switch (objectType)
                        {
                            case EWrappedObjectType.ClientSideObject:
                                return null;
                            // A new proxy is created here but not added to _objects.
                            case EWrappedObjectType.Connection:
                                return new WrapperDbConnection(id, this);
                            case EWrappedObjectType.Command:
                                return new WrapperDbCommand(id, this);
                            case EWrappedObjectType.Transaction:
                                return new WrapperDbTransaction(id, this);
                            case EWrappedObjectType.DataParameter:
                                return new WrapperDbDataParameter(id, this);
                            case EWrappedObjectType.DataReader:
                                return new WrapperDataReader(id, this);
                            case EWrappedObjectType.DataParameterCollection:
                                return new WrapperDataParameterCollection(id, this);
                            case EWrappedObjectType.CollectionEnumerator:
                                return new WrapperParametersCollectionEnumerator(id, this);
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private byte[] SendCommand(byte[] message)
        {
            if (_service != null)
                return _service.DBWrapperMethod(message);
            return null;
        }

        public byte[] OnCommand(byte[] message)
        {
            EWrapperCommand cmd;
            var args = new List<object>();
            using (var ms = new MemoryStream(message))
            {
                using (var br = new BinaryReader(ms))
                {
                    cmd = (EWrapperCommand)br.ReadInt32();
                    var count = br.ReadInt32();
                    // Every argument in an incoming command is resolved through ValueTypesBinder;
                    // a type the binder rejects throws SerializationException before the derived
                    // OnCommand runs.
                    var bf = new BinaryFormatter { Binder = new ValueTypesBinder() };
                    for (var i = 0; i < count; i++)
                    {
                        args.Add(DeserializeObject(ms, br, bf));
                    }
                }
            }
            var result = OnCommand(cmd, args.ToArray());
            // The result is encoded as one tagged value; a ServerSideWrappedObject result travels
            // as its ID.
            return SerializeObject(result);
        }

        protected abstract object OnCommand(EWrapperCommand command, params object[] args);

        /// <summary>
        /// A command's arguments are values (primitives, enums, strings, decimals, dates, guids, DBNull
        /// and arrays of them) and the connection's ConnectionInformation. No other type is made from a
        /// message that arrives through the channel.
        /// </summary>
        private sealed class ValueTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null for a name it cannot resolve, and that case is
                // rejected below.
                var type = Type.GetType(typeName + ", " + assemblyName);
                var element = type;
                // Arrays, including arrays of arrays, are unwrapped so that the check applies to
                // the innermost element type.
                while (element != null && element.IsArray)
                    element = element.GetElementType();
                // UnitySerializationHolder is not a public type, so it is matched by its full name
                // rather than with typeof.
                if (element == null || !(element.IsPrimitive || element.IsEnum || element == typeof(object) || element == typeof(string) ||
                    element == typeof(decimal) || element == typeof(DateTime) || element == typeof(DateTimeOffset) || element == typeof(TimeSpan) ||
                    element == typeof(Guid) || element.FullName == "System.UnitySerializationHolder" || typeof(ConnectionInformation).IsAssignableFrom(element)))
                    throw new SerializationException("A bridge command cannot carry " + typeName);
                return type;
            }
        }

        /// <summary>
        /// Instruct that this object exists already in other domain
        /// </summary>
        public void New(WrappedObject wo)
        {
            lock (_objects)
            {
                // Dictionary.Add throws ArgumentException if the ID is already registered.
                _objects.Add(wo.ID, wo);
            }
        }

        /// <summary>
        /// Find scans the registry by reference, so its cost grows with the number of registered
        /// objects. A match returns a new record with the caller's type under the existing ID;
        /// otherwise the object is registered with New.
        /// </summary>
        public ServerSideWrappedObject Find(object obj, EWrappedObjectType type)
        {
            if (obj == null) return null;
            lock (_objects)
            {
                foreach (var kvp in _objects)
                {
                    if (kvp.Value == obj)
                        return new ServerSideWrappedObject(kvp.Key, type);
                }
            }
            return New(obj, type);
        }

        /// <summary>
        /// This overload works out the type with GetTypeOfDBObject even for an object that is
        /// already registered. An enumerator registered by GetEnumerator would therefore come back
        /// as null here.
        /// </summary>
        public ServerSideWrappedObject Find(object obj)
        {
            if (obj == null) return null;
            lock (_objects)
            {
                foreach (var kvp in _objects)
                {
                    if (kvp.Value == obj)
                    {
                        EWrappedObjectType type;
                        if (!GetTypeOfDBObject(obj, out type))
                            return null;
                        return new ServerSideWrappedObject(kvp.Key, type);
                    }
                }
            }
            return New(obj);
        }

        public ServerSideWrappedObject New(object obj, EWrappedObjectType type)
        {
            if (obj == null) return null;
            // The ID is taken atomically outside the lock, so concurrent calls never share an ID
            // even though they add to the dictionary one at a time.
            var id = Interlocked.Increment(ref _objectID);
            lock (_objects)
            {
                _objects.Add(id, obj);
            }
            // The returned record keeps the real object along with its ID and type.
            return new SSWOWithRealObject(id, type, obj);
        }

        public ServerSideWrappedObject New(object obj)
        {
            if (obj == null) return null;
            EWrappedObjectType type;
            if (!GetTypeOfDBObject(obj, out type))
                return null;
            return New(obj, type);
        }

        public bool GetTypeOfDBObject(object obj, out EWrappedObjectType type)
        {
            // Tests run in this order and the first matching interface decides the type. Anything
            // that matches none is reported as ClientSideObject with false.
            if (obj is System.Data.IDbConnection)
                type = EWrappedObjectType.Connection;
            else if (obj is System.Data.IDbCommand)
                type = EWrappedObjectType.Command;
            else if (obj is System.Data.IDbDataParameter)
                type = EWrappedObjectType.DataParameter;
            else if (obj is System.Data.IDataParameterCollection)
                type = EWrappedObjectType.DataParameterCollection;
            else if (obj is System.Data.IDataReader)
                type = EWrappedObjectType.DataReader;
            else if (obj is System.Data.IDbTransaction)
                type = EWrappedObjectType.Transaction;
            else
            {
                type = EWrappedObjectType.ClientSideObject;
                return false;
            }
            return true;
        }

        public object Get(int id)
        {
            lock (_objects)
            {
                // An unregistered ID throws KeyNotFoundException.
                return _objects[id];
            }
        }

        public void Dispose(int id)
        {
            lock (_objects)
            {
                // Removing an ID that is not registered does nothing.
                _objects.Remove(id);
            }
        }
    }
}
