/*
 * Exposes a parameter collection that lives on the other side of the RemoteObjectsWrapper channel
 * as a local IDataParameterCollection. Each supported member passes a method selector and its
 * arguments to the inherited RemoteInvoke, which puts this wrapper first and sends a single Method
 * command. The reply is then cast to the member's return type. CopyTo, SyncRoot and IsSynchronized
 * throw NotSupportedException without any round trip.
 */
using System;
using System.Collections;
using System.Data;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    internal class WrapperDataParameterCollection : WrappedObject, IDataParameterCollection
    {
        /// <summary>
        /// The base constructor registers this wrapper under id before any command can be sent for
        /// it.
        /// </summary>
        public WrapperDataParameterCollection(int id, RemoteObjectsWrapper objectWrapper)
            : base(id, objectWrapper)
        {
        }

        public IEnumerator GetEnumerator()
        {
            // The enumerator is whatever SendCommand returns, and a reply that is not an
            // IEnumerator throws at this cast.
            return (IEnumerator)RemoteInvoke(EWrapperDataParameterCollection_Method.GetEnumerator);
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            // This is an unboxing cast, so a null or non-int reply throws instead of giving zero.
            get { return (int)RemoteInvoke(EWrapperDataParameterCollection_Method.Count); }
        }

        public object SyncRoot
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsSynchronized
        {
            get { throw new NotSupportedException(); }
        }

        public int Add(object value)
        {
            return (int)RemoteInvoke(EWrapperDataParameterCollection_Method.Add, value);
        }

        public bool Contains(object value)
        {
            // The call binds here unless the argument is statically typed as string. The string
            // overload sends a different selector, so the remote side can tell a value match from
            // a name match.
            return (bool)RemoteInvoke(EWrapperDataParameterCollection_Method.ContainsValue, value);
        }

        public void Clear()
        {
            RemoteInvoke(EWrapperDataParameterCollection_Method.Clear);
        }

        public int IndexOf(object value)
        {
            return (int)RemoteInvoke(EWrapperDataParameterCollection_Method.IndexOfValue, value);
        }

        public void Insert(int index, object value)
        {
            // The index goes before the value, the same order the IList indexer setter uses.
            RemoteInvoke(EWrapperDataParameterCollection_Method.Insert, index, value);
        }

        public void Remove(object value)
        {
            RemoteInvoke(EWrapperDataParameterCollection_Method.Remove, value);
        }

        public void RemoveAt(int index)
        {
            RemoteInvoke(EWrapperDataParameterCollection_Method.RemoveAtIndex, index);
        }

        object IList.this[int index]
        {
            // This indexer is implemented explicitly, so it can only be reached through an IList
            // reference.
            get { return RemoteInvoke(EWrapperDataParameterCollection_Method.IListIndexGet, index); }
            set { RemoteInvoke(EWrapperDataParameterCollection_Method.IListIndexSet, index, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)RemoteInvoke(EWrapperDataParameterCollection_Method.IsReadOnly); }
        }

        public bool IsFixedSize
        {
            get { return (bool)RemoteInvoke(EWrapperDataParameterCollection_Method.IsFixedSize); }
        }

        public bool Contains(string parameterName)
        {
            return (bool)RemoteInvoke(EWrapperDataParameterCollection_Method.ContainsParameterName, parameterName);
        }

        public int IndexOf(string parameterName)
        {
            return (int)RemoteInvoke(EWrapperDataParameterCollection_Method.IndexOfParameterName, parameterName);
        }

        public void RemoveAt(string parameterName)
        {
            RemoteInvoke(EWrapperDataParameterCollection_Method.RemoveAtParameterName, parameterName);
        }

        object IDataParameterCollection.this[string parameterName]
        {
            // The indexer is explicit, so lookup by name needs an IDataParameterCollection
            // reference.
            get
            {
                return RemoteInvoke(EWrapperDataParameterCollection_Method.IListParameterNameGet, parameterName);
            }
            set
            {
                RemoteInvoke(EWrapperDataParameterCollection_Method.IListParameterNameSet, parameterName, value);
            }
        }
    }
}
