/*
 * Implements IDataReader by forwarding every member to RemoteInvoke, inherited from WrappedObject,
 * which is built from an integer id and a RemoteObjectsWrapper. Each call builds an object array
 * whose first element is an EWrapperDataReader_Method value naming the member, followed by that
 * member's arguments. The reply is cast to the interface's return type. Nothing is cached, so
 * every property read and typed getter makes a fresh call. GetValues, GetBytes and GetChars
 * instead expect a two-element reply, a count and the filled data, and copy the data into the
 * caller's array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    internal class WrapperDataReader : WrappedObject, System.Data.IDataReader
    {
        /// <summary>
        /// The constructor only hands id and objectWrapper to the base, and the class declares no
        /// fields, so every answer below comes from RemoteInvoke.
        /// </summary>
        public WrapperDataReader(int id, RemoteObjectsWrapper objectWrapper) : base(id, objectWrapper)
        {
        }
        public string GetName(int i)
        {
            return (string)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetName, i });
        }
        public string GetDataTypeName(int i)
        {
            return (string)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetDataTypeName, i });
        }
        public Type GetFieldType(int i)
        {
            return (Type)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetFieldType, i });
        }
        public object GetValue(int i)
        {
            // GetValue returns the reply uncast, so whatever object RemoteInvoke yields reaches
            // the caller unchanged.
            return RemoteInvoke(new object[] { EWrapperDataReader_Method.GetValue, i });
        }
        public int GetValues(object[] values)
        {
            // values travels inside the argument array, and the reply is read as object[]: element
            // 0 is the count and element 1 the array of field values.
            object[] ret = (object[])RemoteInvoke(new object[] { EWrapperDataReader_Method.GetValues, values });
            // For a null or empty values the copy is skipped and only the count is returned.
            // Otherwise CopyTo starts at index 0 and throws ArgumentException if the returned
            // array is longer than values, for example 5 fields into a 3-slot array.
            if (values != null && values.Length != 0)
            {
                ((object[])ret[1]).CopyTo(values, 0);
            }
            // This is an unboxing cast, so ret[0] must hold exactly a boxed int; a boxed long
            // would throw InvalidCastException.
            return (int)ret[0];
        }

        public int GetOrdinal(string name)
        {
            return (int)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetOrdinal, name });
        }

        /// <summary>
        /// Like every typed getter here, this unboxes the reply, so it must arrive boxed as exactly
        /// that type; a DBNull reply would throw InvalidCastException, which is why callers check
        /// IsDBNull first.
        /// </summary>
        public bool GetBoolean(int i)
        {
            return (bool)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetBoolean, i });
        }

        public byte GetByte(int i)
        {
            return (byte)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetByte, i });
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            // As GetValues: the host returns the count and the filled buffer.
            object[] ret = (object[])RemoteInvoke(new object[] { EWrapperDataReader_Method.GetBytes, i, fieldOffset, buffer, bufferoffset, length });
            // A null buffer skips the copy and the caller gets only the count in ret[0];
            // IDataRecord callers use that form to ask for the field length.
            if (buffer != null)
            {
                ((byte[])ret[1]).CopyTo(buffer, 0);
            }
            // ret[0] must be a boxed long, not a boxed int, or this unboxing cast throws
            // InvalidCastException.
            return (long)ret[0];
        }

        public char GetChar(int i)
        {
            return (char)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetChar, i });
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            // Same reply shape as GetBytes: element 0 is a boxed long count and element 1 a char
            // array, copied into buffer from index 0 when buffer is non-null.
            object[] ret = (object[])RemoteInvoke(new object[] { EWrapperDataReader_Method.GetChars, i, fieldoffset, buffer, bufferoffset, length });
            if (buffer != null)
            {
                ((char[])ret[1]).CopyTo(buffer, 0);
            }
            return (long)ret[0];
        }

        public Guid GetGuid(int i)
        {
            return (Guid)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetGuid, i });
        }

        public short GetInt16(int i)
        {
            return (short)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetInt16, i });
        }

        public int GetInt32(int i)
        {
            return (int)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetInt32, i });
        }

        public long GetInt64(int i)
        {
            return (long)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetInt64, i });
        }

        public float GetFloat(int i)
        {
            return (float)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetFloat, i });
        }

        public double GetDouble(int i)
        {
            return (double)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetDouble, i });
        }

        public string GetString(int i)
        {
            return (string)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetString, i });
        }

        public decimal GetDecimal(int i)
        {
            return (decimal)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetDecimal, i });
        }

        public DateTime GetDateTime(int i)
        {
            return (DateTime)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetDateTime, i });
        }

        /// <summary>
        /// This is a reference cast, so a null reply comes back as null rather than throwing.
        /// </summary>
        public IDataReader GetData(int i)
        {
            return (IDataReader)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetData, i });
        }
        public bool IsDBNull(int i)
        {
            return (bool)RemoteInvoke(new object[] { EWrapperDataReader_Method.IsDBNull, i });
        }
        /// <summary>
        /// Only the selector is sent, so using FieldCount in a loop condition makes one call per
        /// iteration.
        /// </summary>
        public int FieldCount
        {
            get
            {
                return (int)RemoteInvoke(new object[] { EWrapperDataReader_Method.FieldCount });
            }
        }
        /// <summary>
        /// Implemented explicitly, so both the integer and the string indexer can only be reached
        /// through an IDataRecord or IDataReader reference, not through a WrapperDataReader
        /// variable.
        /// </summary>
        object System.Data.IDataRecord.this[int i]
        {
            get
            {
                return RemoteInvoke(new object[] { EWrapperDataReader_Method.ThisByIndex, i });
            }
        }
        object System.Data.IDataRecord.this[string name]
        {
            get
            {
                return RemoteInvoke(new object[] { EWrapperDataReader_Method.ThisByIndex, name });
            }
        }

        /// <summary>
        /// Close sends only its selector; IsClosed, Depth and RecordsAffected below each make their
        /// own call rather than reading a local flag.
        /// </summary>
        public void Close()
        {
            RemoteInvoke(new object[] { EWrapperDataReader_Method.Close });
        }
        public DataTable GetSchemaTable()
        {
            return (DataTable)RemoteInvoke(new object[] { EWrapperDataReader_Method.GetSchemaTable });
        }
        public bool NextResult()
        {
            return (bool)RemoteInvoke(new object[] { EWrapperDataReader_Method.NextResult });
        }

        /// <summary>
        /// In normal IDataReader use, callers loop while this returns true and read fields between
        /// calls, so each row costs at least one call here plus one per field read.
        /// </summary>
        public bool Read()
        {
            return (bool)RemoteInvoke(new object[] { EWrapperDataReader_Method.Read });
        }
        public int Depth
        {
            get
            {
                return (int)RemoteInvoke(new object[] { EWrapperDataReader_Method.Depth });
            }
        }
        public bool IsClosed
        {
            get
            {
                return (bool)RemoteInvoke(new object[] { EWrapperDataReader_Method.IsClosed });
            }
        }
        public int RecordsAffected
        {
            get
            {
                return (int)RemoteInvoke(new object[] { EWrapperDataReader_Method.RecordsAffected });
            }
        }
    }
}
