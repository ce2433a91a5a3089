using System;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    public class WrappedObject : ServerSideWrappedObject, IDisposable
    {
        protected RemoteObjectsWrapper _objectWrapper;

        public WrappedObject(int id, RemoteObjectsWrapper objectWrapper)
            : base(id, EWrappedObjectType.ClientSideObject)
        {
            _objectWrapper = objectWrapper;
            // Registered, so a later reply naming the same object gives this wrapper, not a second one
            // whose finalizer would dispose the object in the other domain while this one uses it.
            _objectWrapper.New(this);
        }

        protected object RemoteInvoke(params object[] args)
        {
            object[] commandArgs = new object[args.Length + 1];
            commandArgs[0] = this;
            args.CopyTo(commandArgs, 1);
            return _objectWrapper.SendCommand(EWrapperCommand.Method, commandArgs);
        }

        public void SetProperty(string name, object value)
        {
            _objectWrapper.SendCommand(EWrapperCommand.SetProperty, this, name, value);
        }

        ~WrappedObject()
        {
            // At process exit the remoting channel to the bridge is gone already.
            if (!Environment.HasShutdownStarted)
                Dispose();
        }

        public void Dispose()
        {
            _objectWrapper.SendCommand(EWrapperCommand.Dispose, ID, this);
            _objectWrapper.Dispose(ID);
            GC.SuppressFinalize(this);
        }
    }

    public class SSWOWithRealObject : ServerSideWrappedObject
    {
        private object _dbObject;

        public SSWOWithRealObject(int id, EWrappedObjectType type, object dbObject)
            : base(id, type)
        {
            _dbObject = dbObject;
        }

        public object DBObject { get { return _dbObject; } }
    }

    public class ServerSideWrappedObject
    {
        private int _id;
        private EWrappedObjectType _type;

        public ServerSideWrappedObject(int id, EWrappedObjectType type)
        {
            _id = id;
            _type = type;
        }

        public int ID
        {
            get { return _id; }
        }

        public EWrappedObjectType Type
        {
            get { return _type; }
        }
    }
}
