/*
 * Implements IDbDataParameter by forwarding each property accessor to the inherited RemoteInvoke
 * with an EWrapperDbDataParameter_Method selector; setters append the assigned value. No property
 * value is stored locally, so a value assigned and then read back comes from a second call. Unlike
 * the other wrappers in this folder, the class is public.
 */
using System.Data;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    public class WrapperDbDataParameter : WrappedObject, System.Data.IDbDataParameter
    {
        public WrapperDbDataParameter(int id, RemoteObjectsWrapper objectWrapper) : base(id, objectWrapper)
        {
        }
        public DbType DbType
        {
            get
            {
                return (DbType)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.DbTypeGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.DbTypeSet, value });
            }
        }
        public ParameterDirection Direction
        {
            get
            {
                return (ParameterDirection)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.DirectionGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.DirectionSet, value });
            }
        }
        /// <summary>
        /// IsNullable has a single selector and no setter, matching IDataParameter, where it is
        /// read-only.
        /// </summary>
        public bool IsNullable
        {
            get
            {
                return (bool)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.IsNullable });
            }
        }
        public string ParameterName
        {
            get
            {
                return (string)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.ParameterNameGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.ParameterNameSet, value });
            }
        }

        public string SourceColumn
        {
            get
            {
                return (string)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.SourceColumnGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.SourceColumnSet, value });
            }
        }
        public DataRowVersion SourceVersion
        {
            get
            {
                return (DataRowVersion)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.SourceVersionGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.SourceVersionSet, value });
            }
        }
        /// <summary>
        /// Value is sent and returned as a plain object with no cast, so on this side null and
        /// DBNull pass through unchanged in both directions.
        /// </summary>
        public object Value
        {
            get
            {
                return RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.ValueGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.ValueSet, value });
            }
        }
        /// <summary>
        /// Precision and Scale unbox the reply as byte, so a boxed int reply would throw
        /// InvalidCastException; the setter boxes the byte before sending.
        /// </summary>
        public byte Precision
        {
            get
            {
                return (byte)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.PrecisionGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.PrecisionSet, value });
            }
        }
        public byte Scale
        {
            get
            {
                return (byte)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.ScaleGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.ScaleSet, value });
            }
        }
        /// <summary>
        /// Size unboxes the reply as int, and the setter sends the value boxed as int.
        /// </summary>
        public int Size
        {
            get
            {
                return (int)RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.SizeGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbDataParameter_Method.SizeSet, value });
            }
        }
    }
}
