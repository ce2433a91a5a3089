/*
 * Maps .NET types, DbType, SqlDbType and provider type codes onto the ETypeKind categories and
 * back again. It also converts loosely typed values (strings, boxed numbers, DBNull) into the CLR
 * form each kind uses, and wraps XML, DataContract and BinaryFormatter serialization into byte
 * arrays. Conversion is layered: CastObjectToAdapterType calls CastObjectToExternalType, which
 * tries TryCastObjectToExternalType and falls back to NullAdapterFieldValue. Dates go through
 * TryCreateDateTimeValue, which treats integers as ticks clamped to the DateTime range.
 * TryCastObjectToType instead compares with TypedReader's type for the kind and reparses through
 * TryGetObjectByStringPresentation. The only state is the static logger and Encoding, so call
 * order does not matter.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace IxbeDor.Insight.Common.TypeUtils
{
    public static class TypeConversion
    {
        /// <summary>
        /// Exposed for callers; the DataContract string helpers in this class create their own
        /// UTF8Encoding instead of using this field.
        /// </summary>
        public static readonly Encoding Encoding = Encoding.UTF8;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TypeConversion));

        /// <summary>
        /// Runs two checks before GetTypeKind, because that method would return Binary for byte[]
        /// and null for TimeSpan. Here byte[] becomes Text and TimeSpan becomes DateTime. Anything
        /// GetTypeKind cannot map falls back to String; for example typeof(object) and int? both
        /// end as String.
        /// </summary>
        public static ETypeKind ConvertToEType(Type type)
        {
            if (type.Equals(typeof(byte[])))
                return ETypeKind.Text;
            if (type.Equals(typeof(DateTime)) || type.Equals(typeof(TimeSpan)))
                return ETypeKind.DateTime;
            ETypeKind? typeKind = GetTypeKind(type);
            if (typeKind.HasValue)
                return typeKind.Value;
            return ETypeKind.String;
        }

        public static ETypeKind? GetTypeKind(Type type)
        {
            // Type.GetTypeCode reports an enum's underlying integral code, so enums map to Int.
            // Nullable<T>, Guid, arrays and other non-primitive types yield TypeCode.Object and
            // reach the checks below.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Char:
                case TypeCode.String:
                    return ETypeKind.String;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return ETypeKind.Int;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return ETypeKind.Float;
                case TypeCode.Boolean:
                    return ETypeKind.Bool;
                case TypeCode.DateTime:
                    return ETypeKind.DateTime;
            }
            if (type == typeof(Guid))
                return ETypeKind.Guid;
            if (type == typeof(byte[])) return ETypeKind.Binary;

            // Null means no mapping; ConvertToEType substitutes String, while other callers choose
            // their own fallback.
            return null;
        }

        /// <summary>
        /// Every named DbType member has a case, so the default is reached only by an integer cast
        /// to DbType outside the enum. VarNumeric is treated as String and Xml as Text. Example:
        /// DbType.Currency gives Float and DbType.Object gives Binary.
        /// </summary>
        public static ETypeKind? GetColumnTypeKind(DbType sqlDbType)
        {
            switch (sqlDbType)
            {
                case DbType.Boolean:
                    return ETypeKind.Bool;
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                    return ETypeKind.Float;
                case DbType.Binary:
                case DbType.Object:
                    return ETypeKind.Binary;
                case DbType.Byte:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    return ETypeKind.Int;
                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return ETypeKind.DateTime;
                case DbType.Guid:
                    return ETypeKind.Guid;
                case DbType.AnsiString:
                case DbType.String:
                case DbType.VarNumeric:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    return ETypeKind.String;
                case DbType.Xml:
                    return ETypeKind.Text;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Int always widens to BigInt, whatever the source width. String becomes a variable-length
        /// Unicode type and Text a long one. Binary and any kind without a case fall to VarBinary.
        /// </summary>
        public static OleDbType ConvertToOleDbType(ETypeKind kind)
        {
            switch (kind)
            {
                case ETypeKind.String:
                    return OleDbType.VarWChar;
                case ETypeKind.Int:
                    return OleDbType.BigInt;
                case ETypeKind.Float:
                    return OleDbType.Double;
                case ETypeKind.Bool:
                    return OleDbType.Boolean;
                case ETypeKind.DateTime:
                    return OleDbType.Date;
                case ETypeKind.Guid:
                    return OleDbType.Guid;
                case ETypeKind.Text:
                    return OleDbType.LongVarWChar;
                default:
                    return OleDbType.VarBinary;
            }
        }

        /// <summary>
        /// Mirrors the OLE DB mapping: String becomes OdbcType.Text, Text becomes NText and Bool
        /// becomes Bit. Binary and unlisted kinds fall to VarBinary.
        /// </summary>
        public static OdbcType ConvertToODBCType(ETypeKind kind)
        {
            switch (kind)
            {
                case ETypeKind.String:
                    return OdbcType.Text;
                case ETypeKind.Int:
                    return OdbcType.BigInt;
                case ETypeKind.Float:
                    return OdbcType.Double;
                case ETypeKind.Bool:
                    return OdbcType.Bit;
                case ETypeKind.DateTime:
                    return OdbcType.DateTime;
                case ETypeKind.Guid:
                    return OdbcType.UniqueIdentifier;
                case ETypeKind.Text:
                    return OdbcType.NText;
                default:
                    return OdbcType.VarBinary;
            }
        }

        /// <summary>
        /// Float maps to Decimal here, although GetTypeByETypeKind holds Float as double. Passing
        /// the result through GetColumnTypeKind returns the same kind for each case:
        /// Float→Decimal→Float, Text→Xml→Text, Int→Int64→Int.
        /// </summary>
        public static DbType ConvertToDbType(ETypeKind kind)
        {
            switch (kind)
            {
                case ETypeKind.Bool:
                    return DbType.Boolean;
                case ETypeKind.DateTime:
                    return DbType.DateTime;
                case ETypeKind.Float:
                    return DbType.Decimal;
                case ETypeKind.Guid:
                    return DbType.Guid;
                case ETypeKind.Int:
                    return DbType.Int64;
                case ETypeKind.String:
                    return DbType.String;
                case ETypeKind.Text:
                    return DbType.Xml;
                case ETypeKind.Binary:
                    return DbType.Binary;
                default:
                    return DbType.Binary;
            }
        }

        /// <summary>
        /// Gives the CLR type that holds each kind's values. Int uses long and Float uses double,
        /// while Text shares string with String. Unknown kinds default to string.
        /// </summary>
        public static Type GetTypeByETypeKind(ETypeKind type)
        {
            switch (type)
            {
                case ETypeKind.Bool:
                    return typeof(bool);
                case ETypeKind.DateTime:
                    return typeof(DateTime);
                case ETypeKind.Float:
                    return typeof(double);
                case ETypeKind.Guid:
                    return typeof(Guid);
                case ETypeKind.Int:
                    return typeof(long);
                case ETypeKind.String:
                    return typeof(string);
                case ETypeKind.Text:
                    return typeof(string);
                case ETypeKind.Binary:
                    return typeof(byte[]);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Null, DBNull and Type.Missing give false with a null result. A value whose runtime type
        /// equals the type TypedReader reports for the kind is returned unchanged. Otherwise the
        /// value is reparsed from its ToString() text. For example, when the types differ, the
        /// string "12" with kind Int becomes int 12.
        /// </summary>
        public static bool TryCastObjectToType(object value, ETypeKind type, out Object result)
        {
            if (value != null && value != DBNull.Value && value != Type.Missing)
            {
                var sourceType = value.GetType();
                var adapterType = TypedReader.GetTypeKindType(type, false);
                if (!sourceType.Equals(adapterType))
                    return TryGetObjectByStringPresentation(type, value, out result);
                result = value;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Culture-aware conversion that returns false instead of throwing. Null succeeds only for
        /// String, giving null. For the String and Text kinds any non-empty value goes straight to
        /// ToString(), so even an empty string succeeds. For every other kind an empty or
        /// whitespace string fails before parsing. Any exception from the parsing calls below is
        /// logged and turned into false.
        /// </summary>
        public static bool TryCastObjectToExternalType(Object value, CultureInfo cultureInfo, ETypeKind type, out object outResult)
        {
            if (value == null && type == ETypeKind.String)
            {
                outResult = null;
                return true;
            }
            if (value != null && (DBNull.Value != value) && (Type.Missing != value))
            {
                try
                {
                    if (type == ETypeKind.String || type == ETypeKind.Text)
                    {
                        outResult = value.ToString();
                        return true;
                    }

                    if (value is string)
                    {
                        var str = value as string;
                        if (String.IsNullOrEmpty(str) || String.IsNullOrWhiteSpace(str))
                        {
                            outResult = null;
                            return false;
                        }
                    }
                    object result;
                    var strValue = value.ToString();

                    switch (type)
                    {
                        // A value that cannot be made into a DateTime still returns true, with
                        // DateTime.MinValue as the result and an error logged.
                        case ETypeKind.DateTime:
                            if (TryCreateDateTimeValue(value, cultureInfo, out DateTime dateTime))
                            { 
                                result = dateTime;
                            }
                            else
                            {
                                result = DateTime.MinValue;
                                _logger.ErrorFormat("Can't convert to adapter type {0}", type);
                            }

                            break;
                        // Tries "true"/"false" first; otherwise the text must convert to Int16,
                        // and a positive number means true. Example: "1" gives true, while "0" and
                        // "-3" give false. "abc" and "70000" throw, land in the catch and return
                        // false.
                        case ETypeKind.Bool:
                            bool v;
                            if(!Boolean.TryParse(strValue, out v))
                                result = (Convert.ToInt16(strValue) > 0);
                            else
                            {
                                result = v;
                            }
                            break;
                        case ETypeKind.String:
                            result = strValue;
                            break;
                        // An existing Guid is kept. Other text is parsed by the Guid constructor,
                        // which throws on a bad format; the catch turns that into false.
                        case ETypeKind.Guid:
                            if (value is Guid)
                                result = value;
                            else
                                result = new Guid(strValue);
                            break;
                        case ETypeKind.Int:
                            
                            // The text is read as a double in Constants.DefaultCulture and then
                            // rounded by Convert.ToInt32, half to even: "2.5" gives 2, "3.5" gives
                            // 4 and "7" gives 7. Values beyond the Int32 range throw and give
                            // false. The result is a boxed int, not long.
                            result = Convert.ToInt32(Convert.ToDouble(strValue, Constants.DefaultCulture));
                            break;
                        case ETypeKind.Float:
                            // The numeric kinds always parse with Constants.DefaultCulture; the
                            // cultureInfo argument only affects the DateTime case.
                            result = Convert.ToDouble(strValue, Constants.DefaultCulture);
                            break;
                        default:
                            result = strValue;
                            break;
                    }

                    outResult = result;
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    outResult = null;
                    return false;
                }
            }

            outResult = null;
            return false;
        }

        /// <summary>
        /// Never reports failure. A failed conversion is replaced by the kind's value from
        /// NullAdapterFieldValue; for example, "abc" for Int gives 0 and "abc" for Guid gives
        /// Guid.Empty.
        /// </summary>
        private static object CastObjectToExternalType(Object value, CultureInfo cultureInfo, ETypeKind type)
        {
            object result;
            if (!TryCastObjectToExternalType(value, cultureInfo, type, out result))
            {
                result = NullAdapterFieldValue(type);
            }
            return result;
        }

        /// <summary>
        /// Adapter values always use Constants.DefaultCulture, including when parsing date text.
        /// </summary>
        public static object CastObjectToAdapterType(Object value, ETypeKind type)
        {
            return CastObjectToExternalType(value, Constants.DefaultCulture, type);
        }

        /// <summary>
        /// Fallbacks for failed conversions. DateTime and Binary give null rather than a sentinel
        /// value, Int gives boxed int 0 and Float gives boxed double 0.0.
        /// </summary>
        private static object NullAdapterFieldValue(ETypeKind type)
        {
            switch (type)
            {
                case ETypeKind.Bool:
                    return false;
                case ETypeKind.DateTime:
                    return null;
                case ETypeKind.Float:
                    return 0.0;
                case ETypeKind.Guid:
                    return Guid.Empty;
                case ETypeKind.Int:
                    return 0;
                case ETypeKind.String:
                case ETypeKind.Text:
                    return string.Empty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Differs from NullAdapterFieldValue: DateTime gives DateTime.MinValue, and both Int and
        /// Float give boxed int 0, so Float does not get a double. An undefined kind throws instead
        /// of returning null.
        /// </summary>
        public static object GetDefaultValue(ETypeKind typeKind)
        {
            switch (typeKind)
            {
                case ETypeKind.Text:
                case ETypeKind.String:
                    return String.Empty;
                case ETypeKind.Int:
                case ETypeKind.Float:
                    return 0;
                case ETypeKind.Bool:
                    return false;
                case ETypeKind.DateTime:
                    return DateTime.MinValue;
                case ETypeKind.Guid:
                    return Guid.Empty;
                case ETypeKind.Binary:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException("typeKind");
            }
        }

        /// <summary>
        /// Treats the number as ticks and clamps it into the DateTime range so the constructor
        /// cannot throw. For example, -5 becomes DateTime.MinValue and long.MaxValue becomes
        /// DateTime.MaxValue.
        /// </summary>
        private static DateTime CreateDateTime(long l)
        {
            if (l < DateTime.MinValue.Ticks)
            {
                l = DateTime.MinValue.Ticks;
            } else if (l > DateTime.MaxValue.Ticks)
            {
                l = DateTime.MaxValue.Ticks;
            }
            return new DateTime(l);
        }

        /// <summary>
        /// Checks run in a fixed order. Empty inputs succeed as DateTime.MinValue. Decimal and
        /// Int64 values are taken as ticks, and a DateTime passes through unchanged. A string is
        /// tried first as an integer tick count and only then as date text in the given culture.
        /// Any other runtime type, such as int or double, fails with MinValue.
        /// </summary>
        public static bool TryCreateDateTimeValue(Object rawData, CultureInfo cultureInfo, out DateTime dateTime)
        {
            if ((rawData == null) || (DBNull.Value == rawData) || (Type.Missing == rawData))
            {
                dateTime = DateTime.MinValue;
                _logger.DebugFormat("Empty raw data interpeted as DateTime.MinValue");
                return true;
            }
            if (rawData is Decimal)
            {
                // Convert.ToInt64 rounds a fractional Decimal to the nearest tick, half to even,
                // and throws OverflowException outside the Int64 range.
                dateTime = CreateDateTime(Convert.ToInt64(rawData));
                return true;
            }
            if (rawData is Int64)
            {
                dateTime = CreateDateTime((long) rawData);
                return true;
            }
            if (rawData is DateTime)
            {
                dateTime = (DateTime)rawData;
                return true;
            }
            if (rawData is string)
            {
                var str = (string) rawData;

                long l;
                // NumberStyles.Any lets the tick text carry a sign, group separators or a currency
                // symbol for the culture. So "1,000" can be read as 1000 ticks in a culture that
                // groups with commas, before any date parse is tried.
                if (Int64.TryParse(str, NumberStyles.Any, cultureInfo, out l))
                {
                    dateTime = CreateDateTime(l);
                    return true;
                }
                if (DateTime.TryParse(str, cultureInfo, DateTimeStyles.None, out dateTime))
                {
                    return true;
                }
                _logger.DebugFormat("Can't create DateTime from raw data string = '{0}'", str);
                dateTime = DateTime.MinValue;
                return false;
            }
            _logger.DebugFormat("Can't create DateTime from raw data Type = '{0}', value = '{1}'", rawData.GetType(),
                                rawData);
            dateTime = DateTime.MinValue;
            return false;
        }

        public static bool TryCreateDateTimeValue(Object rawData, out DateTime dateTime)
        {
            // Uses Constants.DefaultCulture.
            return TryCreateDateTimeValue(rawData, Constants.DefaultCulture, out dateTime);
        }

        /// <summary>
        /// Parses source.ToString() into the kind's CLR value using Constants.DefaultCulture. Each
        /// case sets value to null on failure, and a null value is what produces the false return.
        /// Binary can never succeed here, and a kind without a case throws.
        /// </summary>
        public static bool TryGetObjectByStringPresentation(ETypeKind type, object source, out object value)
        {
            if (source == null)
            {
                value = null;
                return false;
            }
            var str = source.ToString();

            switch (type)
            {
                // Date text is tried before ticks, the reverse of TryCreateDateTimeValue, and
                // ticks are not clamped here. A tick count outside the DateTime range makes the
                // constructor throw ArgumentOutOfRangeException instead of returning false.
                case ETypeKind.DateTime:
                    {
                        DateTime result;
                        if (DateTime.TryParse(str, Constants.DefaultCulture, DateTimeStyles.None, out result))
                        {
                            value = result;
                            break;
                        }
                        long ticks;
                        if (!Int64.TryParse(str, NumberStyles.Integer, Constants.DefaultCulture, out ticks))
                        {
                            value = null;
                        }
                        else
                        {
                            value = new DateTime(ticks);
                        }
                        break;
                    }
                // Example: "True" gives true, "2" gives true, "0" gives false, and "yes" gives
                // null and a false return.
                case ETypeKind.Bool:
                    {
                        bool result;
                        int iResult;
                        if (Boolean.TryParse(str, out result))
                        {
                            value = result;
                            break;
                        }

                        if (Int32.TryParse(str, NumberStyles.Integer, Constants.DefaultCulture, out iResult))
                        {
                            value = (iResult>0);
                            break;
                        }

                        value = null;
                        
                        break;
                    }
                case ETypeKind.String:
                    value = str;
                    break;
                
                case ETypeKind.Text:
                    value = str;
                    break;
                case ETypeKind.Guid:
                    {
                        Guid result;
                        if (Guid.TryParse(str, out result))
                        {
                            value = result;
                        }
                        else
                        {
                            value = null;
                        }
                        break;
                    }
                // Whole numbers parse directly as Int32 in the current culture. Anything else is
                // read as a double in the default culture, rounded by Math.Round half to even, and
                // converted. Example: "4.5" gives 4 and "5.5" gives 6. A double beyond the Int32
                // range makes Convert.ToInt32 throw OverflowException.
                case ETypeKind.Int:
                    {
                        Int32 iResult;
                        double dResult;
                        if (Int32.TryParse(str, out iResult))
                        {
                            value = iResult;
                        }
                        else
                        {
                            if (!double.TryParse(str, NumberStyles.Number, Constants.DefaultCulture,
                                                 out dResult))
                            {
                                value = null;
                            }
                            else
                            {
                                value = Convert.ToInt32(Math.Round(dResult));                            }
                        }
                        break;
                    }
                case ETypeKind.Float:
                    {
                        double result;
                        if (Double.TryParse(str, NumberStyles.Number, Constants.DefaultCulture, out result))
                        {
                            value = result;
                        }
                        else
                        {
                            value = null;
                        }
                        break;
                    }
                case ETypeKind.Binary:
                    value = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
            if (value == null)
            {
                _logger.DebugFormat("Can't convert {0} to ETypeKind {1}", source, type);
                return false;
            }

            return true;
        }

        #region serialization

        /// <summary>
        /// XML-serializes using value's runtime type. Null gives an empty array, which Deserialize
        /// turns back into default(T). With useStandartNamespaces false, the single empty
        /// prefix/namespace pair stops the serializer from adding its default xsi and xsd
        /// declarations to the root.
        /// </summary>
        public static byte[] Serialize(object value, bool useStandartNamespaces = true)
        {
            if (value == null)
            {
                return new byte[0];
            }
            using (var memoryStream = new MemoryStream())
            {
                XmlSerializer xs = new XmlSerializer(value.GetType());
                if (useStandartNamespaces)
                {
                    xs.Serialize(memoryStream, value);
                }
                else
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                    xs.Serialize(memoryStream, value, ns);
                }
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Resolves a serialized type against assemblies already loaded in the current AppDomain by
        /// simple assembly name only (the text before the first comma), after stripping Version
        /// parts from the type name. It returns null when no loaded assembly matches, or when the
        /// cleaned name is not found in the first match.
        /// </summary>
        public sealed class VersionConfigToNamespaceAssemblyObjectBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type typeToDeserialize = null;
                
                String exeAssembly = assemblyName.Split(new [] {','})[0];

                Assembly[] ayAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly assembly in ayAssemblies)
                {
                    if (assembly.FullName != null && assembly.FullName.Split(new[] {','})[0] == exeAssembly)
                    {
                 
                        // Generic type names embed assembly-qualified arguments carrying
                        // Version=…, so those parts are stripped before GetType looks up the name.
                        typeName = RemoveVersion(typeName);
                        typeToDeserialize = 
                            assembly.GetType(typeName);
                        break;
                    }
                }

                return typeToDeserialize;
            }

            public static string RemoveVersion(string source)
            {
                int indexOfVersion;
                do
                {
                    indexOfVersion = source.IndexOf("Version");
                    if (indexOfVersion != -1)
                    {
                        int indexOfVersionEnd = source.IndexOf(',', indexOfVersion);
                        if (indexOfVersionEnd == -1)
                            break;
                        try
                        {
                            source = source.Remove(indexOfVersion, indexOfVersionEnd - indexOfVersion + 1);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    }
                } while (indexOfVersion != -1);

                return source;
            }
        }

        public static T Deserialize<T>(byte[] data)
        {
            // Mirrors Serialize, which writes an empty array for null.
            if ((data == null) || (data.Length == 0))
            {
                return default(T);
            }
            using (var memoryStream = new MemoryStream(data))
            using (var reader = new XmlTextReader(memoryStream) { XmlResolver = null,WhitespaceHandling = WhitespaceHandling.Significant, Normalization = true})
            {
                var xs = new XmlSerializer(typeof(T));
                return (T)xs.Deserialize(reader);
            }
        }

        public static string SerializeDataContractToString(object obj)
        {
            return SerializeDataContractToString(obj, null);
        }

        /// <summary>
        /// Decodes as UTF-8, which matches what DataContractSerializer writes when WriteObject
        /// targets a stream.
        /// </summary>
        public static string SerializeDataContractToString(object obj, IDataContractSurrogate surrogate)
        {
            var encoding = new UTF8Encoding();
            return encoding.GetString(SerializeDataContract(obj, surrogate));
        }

        /// <summary>
        /// obj must not be null, because its runtime type chooses the serializer.
        /// </summary>
        public static byte[] SerializeDataContract(object obj, IDataContractSurrogate surrogate = null)
        {
            using (var memoryStream = new MemoryStream())
            {
                var ser = GetDataContractSerializer(obj.GetType(), surrogate);
                ser.WriteObject(memoryStream, obj);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Like SerializeDataContract but written through an indenting XmlWriter, and never with a
        /// surrogate. The writer is disposed before the stream is read so that all buffered output
        /// reaches it. The default writer settings also emit an XML declaration.
        /// </summary>
        public static byte[] SerializeDataContractToXml(object obj)
        {
            using (var memoryStream = new MemoryStream())
            {
                var xmlWriterSettings = new XmlWriterSettings { Indent = true };
                using (var writer = XmlWriter.Create(memoryStream, xmlWriterSettings))
                {
                    var ser = GetDataContractSerializer(obj.GetType(), null);
                    ser.WriteObject(writer, obj);
                    writer.Flush();
                }
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// With a surrogate, its known custom types are collected and passed on, with an unlimited
        /// object-graph size, extension data kept and object references not preserved. Without a
        /// surrogate the plain constructor is used.
        /// </summary>
        private static DataContractSerializer GetDataContractSerializer(Type type, IDataContractSurrogate surrogate)
        {
            if (surrogate != null)
            {
                var customTypes = new Collection<Type>();
                surrogate.GetKnownCustomDataTypes(customTypes);
                return new DataContractSerializer(type, customTypes, int.MaxValue, false, false, surrogate);
            }
            return new DataContractSerializer(type);
        }

        public static T DeserializeDataContract <T> (string data)
        {
            return DeserializeDataContract<T>(data, null);
        }

        public static T DeserializeDataContract<T>(string data, IDataContractSurrogate surrogate)
        {
            var encoding = new UTF8Encoding();
            // Encodes as UTF-8, the inverse of SerializeDataContractToString.
            return DeserializeDataContract <T> (encoding.GetBytes(data), surrogate);
        }

        public static T DeserializeDataContract <T> (byte[] data)
        {
            return DeserializeDataContract<T>(data, null);
        }

        /// <summary>
        /// A null array throws from the MemoryStream constructor. An empty array goes to the
        /// serializer instead of becoming default(T) as in Deserialize.
        /// </summary>
        public static T DeserializeDataContract<T>(byte[] data, IDataContractSurrogate surrogate)
        {
            var ser = GetDataContractSerializer(typeof(T), surrogate);
            using (var memoryStream = new MemoryStream(data))
            {
                return (T)ser.ReadObject(memoryStream);
            }
        }

        /// <summary>
        /// Writes value with BinaryFormatter into a memory stream; the result is null only when
        /// nothing was written.
        /// </summary>
        public static byte[] SerializeValue(object value)
        {
            MemoryStream memStrem = new MemoryStream();
            IFormatter facade = new BinaryFormatter();
            facade.Serialize(memStrem, value);
            if (memStrem.Length > 0)
            {
                return memStrem.ToArray();
            }
            else
                return null;

        }

        /// <summary>
        /// Counterpart of SerializeValue. The binder lets type names that carry other assembly
        /// versions resolve against loaded assemblies. An empty array gives null, and a null array
        /// throws on the Length check.
        /// </summary>
        public static object DeserializeValue(byte[] data)
        {
            if (data.Length > 0)
            {
                MemoryStream filteredDataMS = new MemoryStream(data);
                IFormatter filteredFormatterFacade = new BinaryFormatter();
                filteredFormatterFacade.Binder = new VersionConfigToNamespaceAssemblyObjectBinder();
                return filteredFormatterFacade.Deserialize(filteredDataMS);
                
            }
            return null;
        }

        #endregion

        /// <summary>
        /// DBNull passes through. For Int, a bool becomes 1 or 0 and anything else must parse as
        /// Int32 from its text; for String the value becomes ToString(). Other kinds, and any
        /// conversion that throws (null included, through ToString), return the input after
        /// logging. Example: "42" gives 42, while "4.2" is logged and returned as the string.
        /// </summary>
        public static object ConvertToSQLValue(object value, ETypeKind type)
        {
            if (value is DBNull) return value;
            try
            {
                switch (type)
                {
                    case ETypeKind.Int:
                        if (value is bool)
                            return ((bool) value) ? 1 : 0;
                        else
                            return Int32.Parse(value.ToString());
                    case ETypeKind.String:
                        return value.ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("", ex);
            }
            return value;
        }

        /// <summary>
        /// Extension mapping onto DbType. Text and NText go to Xml, Timestamp to Time, Variant and
        /// Udt to Object, and both Real and Float to Double. Members without a case, such as Time
        /// and Structured, fall back to String.
        /// </summary>
        public static DbType ConvertSQLToDbType(this SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.BigInt:
                    return DbType.Int64;
                case SqlDbType.Binary:
                    return DbType.Binary;
                case SqlDbType.Bit:
                    return DbType.Boolean;
                case SqlDbType.Char:
                    return DbType.String;
                case SqlDbType.Date:
                    return DbType.Date;
                case SqlDbType.DateTime:
                    return DbType.DateTime;
                case SqlDbType.DateTime2:
                    return DbType.DateTime2;
                case SqlDbType.DateTimeOffset:
                    return DbType.DateTimeOffset;
                case SqlDbType.Decimal:
                    return DbType.Decimal;
                case SqlDbType.Float:
                    return DbType.Double;
                case SqlDbType.Image:
                    return DbType.Binary;
                case SqlDbType.Int:
                    return DbType.Int32;
                case SqlDbType.Money:
                    return DbType.Currency;
                case SqlDbType.NChar:
                    return DbType.String;
                case SqlDbType.NText:
                    return DbType.Xml;
                case SqlDbType.NVarChar:
                    return DbType.String;
                case SqlDbType.Real:
                    return DbType.Double;
                case SqlDbType.UniqueIdentifier:
                    return DbType.Guid;
                case SqlDbType.SmallDateTime:
                    return DbType.DateTime;
                case SqlDbType.SmallInt:
                    return DbType.Int16;
                case SqlDbType.SmallMoney:
                    return DbType.Currency;
                case SqlDbType.Text:
                    return DbType.Xml;
                case SqlDbType.Timestamp:
                    return DbType.Time;
                case SqlDbType.TinyInt:
                    return DbType.Byte;
                case SqlDbType.VarBinary:
                    return DbType.Binary;
                case SqlDbType.VarChar:
                    return DbType.String;
                case SqlDbType.Variant:
                    return DbType.Object;
                case SqlDbType.Xml:
                    return DbType.Xml;
                case SqlDbType.Udt:
                    return DbType.Object;
                default:
                    return DbType.String;
            }
        }

        /// <summary>
        /// Maps a numeric column type code to a kind for provider "oledb" or "odbc"/"dsn", compared
        /// after ToLower. Codes that are listed with null, codes not listed, and any other provider
        /// name all give null. A null provider throws on ToLower. Example: ("OleDb", 130) gives
        /// String, ("ODBC", 3) gives Bool and ("oledb", 128) gives null.
        /// </summary>
        public static ETypeKind? GetColumnType(string provider, int typeIndex)
        {
            if (provider.ToLower().Equals("oledb"))
            {
                switch (typeIndex)
                {
                    case 2:
                    case 129:
                    case 130:
                    case 200:
                    case 201:
                    case 202:
                    case 203:
                        return ETypeKind.String;
                    case 3:
                    case 17:
                    case 20:
                        return ETypeKind.Int;
                    case 12:
                    case 128:
                    case 204:
                    case 205:
                        return null;
                    case 11:
                        return ETypeKind.Bool;
                    case 7:
                    case 133:
                    case 135:
                        return ETypeKind.DateTime;
                    case 4:
                    case 5:
                    case 6:
                    case 131:
                    case 139:
                        return ETypeKind.Float;
                    case 72:
                        return ETypeKind.Guid;
                }
            }
            else
                if (provider.ToLower().Equals("odbc") || provider.ToLower().Equals("dsn"))
                {
                    switch (typeIndex)
                    {
                        case 4:
                        case 11:
                        case 12:
                        case 13:
                        case 18:
                        case 22:
                            return ETypeKind.String;
                        case 1:
                        case 10:
                        case 17:
                        case 20:
                            return ETypeKind.Int;
                        case 2:
                        case 9:
                        case 21:
                            return null;
                        case 3:
                            return ETypeKind.Bool;
                        case 5:
                        case 23:
                            return ETypeKind.DateTime;
                        case 6:
                        case 7:
                        case 8:
                        case 14:
                            return ETypeKind.Float;
                        case 15:
                            return ETypeKind.Guid;
                        default:
                            return null;
                    }
                }
            return null;
        }

        public static object GetDefaultValue(Type type, string name)
        {
            if (type.IsEnum)
            {
                // An empty name gives the first element of Enum.GetValues; otherwise Enum.Parse
                // requires an existing name and throws for an unknown one.
                return string.IsNullOrEmpty(name) ? Enum.GetValues(type).GetValue(0) : Enum.Parse(type, name);
            }

            if (type == typeof(string))
                return string.Empty;
            if (type == typeof(Guid))
                return Guid.Empty;

            if (type == typeof(DateTime))
                return DateTime.MinValue;

            // Converting 0 covers the numeric types, bool and char, giving 0.0 for double and
            // false for bool. Types that cannot convert from int, Nullable<T> among them, are
            // logged and return null.
            try
            {
                return Convert.ChangeType(0, type);
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("Could not get empty value for type: '{0}'. {1}", type.Name, ex);
                return null;
            }
        }

        /// <summary>
        /// The ampersand is replaced first so that the '&amp;' inside the entities added afterwards
        /// is not escaped again. Example: a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp;
        /// &amp;quot;c&amp;quot;. A null input gives an empty builder and so an empty string.
        /// </summary>
        public static string EscapeXML(String input)
        {
            var sb = new StringBuilder(input);
            sb.Replace("&", "&amp;");
            sb.Replace("\"", "&quot;");
            sb.Replace("'", "&apos;");
            sb.Replace("<", "&lt;");
            sb.Replace(">", "&gt;");
            return sb.ToString();
        }

        /// <summary>
        /// Null stays null rather than becoming an empty string.
        /// </summary>
        public static string GetStringByObject(object value)
        {
            if (value != null)
            {
                return value.ToString();
            }
            return null;
        }

        /// <summary>
        /// Enums are parsed case-sensitively from the value's text, which may be a member name or a
        /// numeric string. Other targets go through Convert.ChangeType, which needs an IConvertible
        /// value and throws on failure, including for Nullable targets.
        /// </summary>
        public static object ConvertToCSharpType(Type type, object value)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, value.ToString());
            }
            return Convert.ChangeType(value, type);
        }
    }
}
