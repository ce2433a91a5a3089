/*
 * Exposes a row being created or edited as an IDataRecord. Values come from NewValues first, then
 * from the Source row through the updater's object accessor. Each typed getter casts the result of
 * GetValue, so it needs the stored value to be exactly that type.
 */
namespace Ixbedor.Insight.Node.Services
{
    using System;
    using System.Data;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataProcessing;

    partial class RowContainer<TModel>
    {
        private partial class RowUpdater
        {
            private partial class DataRecord : IDataRecord
            {
                /// <summary>
                /// A new value for a non-editable field is accepted only when Source is null, as
                /// for a row being created. A field with neither a new value nor a Source throws.
                /// </summary>
                private object GetFieldValue(FieldModelMetadata field)
                {
                    object oldValue;

                    if (this.NewValues.TryGetValue(field.Metadata.Key, out oldValue))
                    {
                        if (!field.Metadata.IsEditable && this.Source != null)
                        {
                            throw new InvalidOperationException(string.Format("Field [{0}] is not editable.", field.Metadata.Key));
                        }

                        return oldValue;
                    }

                    if (this.Source != null)
                    {
                        return this.Updater.ObjectAccessor.GetDimension(this.Source, field.Metadata.Key);
                    }

                    throw new InvalidOperationException(string.Format("Value for field [{0}] not found.", field.Metadata.Key));
                    
                }

                /// <summary>
                /// Maps a name to the field index held in the updater's field table; the string
                /// indexer uses it before GetValue.
                /// </summary>
                public int GetOrdinal(string name)
                {
                    return this.Updater.Fields[name].Index;
                }
                
                #region IDataRecord
                public int FieldCount { get; }

                /// <summary>
                /// Returns value by ordinal position for write opeation
                /// </summary>
                /// <param name="i">Ordinal position for access attempt</param>
                object IDataRecord.this[int i] => this.GetValue(i);

                /// <summary>
                /// Returns value by field name for write opeation
                /// </summary>
                /// <param name="name">Field name for access attempt</param>
                object IDataRecord.this[string name] => this.GetValue(this.GetOrdinal(name));

                /// <summary>
                /// These casts unbox, so the boxed type must match exactly. A boxed int read
                /// through GetInt64 throws InvalidCastException, and a null throws for value types.
                /// </summary>
                public bool GetBoolean(int i)
                {
                    return (bool)this.GetValue(i);
                }

                public byte GetByte(int i)
                {
                    return (byte)this.GetValue(i);
                }

                public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
                {
                    // Returns the field length for a null buffer, otherwise the number of bytes
                    // copied, clamped to what remains after the offset.
                    var data = (byte[])this.GetValue(i);
                    if (buffer == null)
                    {
                        return data.Length;
                    }

                    // With a 10-byte field, fieldOffset 7 and length 5, min(5, 3) copies 3 bytes.
                    // An offset of 12 gives -2, which is clamped to 0, so nothing is copied.
                    var count = (int)Math.Max(0L, Math.Min((long)length, data.Length - fieldOffset));
                    if (count > 0)
                    {
                        Array.Copy(data, fieldOffset, buffer, bufferoffset, count);
                    }

                    return count;
                }

                public char GetChar(int i)
                {
                    return (char)this.GetValue(i);
                }

                /// <summary>
                /// Same contract as GetBytes but for a char array field: the field length for a
                /// null buffer, otherwise the clamped count copied.
                /// </summary>
                public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
                {
                    var data = (char[])this.GetValue(i);
                    if (buffer == null)
                    {
                        return data.Length;
                    }

                    var count = (int)Math.Max(0L, Math.Min((long)length, data.Length - fieldoffset));
                    if (count > 0)
                    {
                        Array.Copy(data, fieldoffset, buffer, bufferoffset, count);
                    }

                    return count;
                }

                public Guid GetGuid(int i)
                {
                    return (Guid)this.GetValue(i);
                }

                public short GetInt16(int i)
                {
                    return (short)this.GetValue(i);
                }

                public int GetInt32(int i)
                {
                    return (int)this.GetValue(i);
                }

                public long GetInt64(int i)
                {
                    return (long)this.GetValue(i);
                }

                public float GetFloat(int i)
                {
                    return (float)this.GetValue(i);
                }

                public double GetDouble(int i)
                {
                    return (double)this.GetValue(i);
                }

                public string GetString(int i)
                {
                    return (string)this.GetValue(i);
                }

                public decimal GetDecimal(int i)
                {
                    return (decimal)this.GetValue(i);
                }

                public DateTime GetDateTime(int i)
                {
                    return (DateTime)this.GetValue(i);
                }

                /// <summary>
                /// Nested readers are not offered for any field.
                /// </summary>
                public IDataReader GetData(int i)
                {
                    throw new NotSupportedException();
                }

                /// <summary>
                /// Reports true only when GetValue returns a null reference.
                /// </summary>
                public bool IsDBNull(int i)
                {
                    return this.GetValue(i) == null;
                }
                #endregion
            }
        }
    }
}
