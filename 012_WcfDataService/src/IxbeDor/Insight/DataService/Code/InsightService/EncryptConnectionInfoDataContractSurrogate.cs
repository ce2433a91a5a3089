/*
 * Acts as a WCF data contract surrogate that swaps a ConnectionInformation object for a nested
 * wrapper on the way out, and turns the wrapper back into a ConnectionInformation on the way in.
 * The wrapper holds a clone of the object with ConnectionString cleared, plus
 * CryptedConnectionString as its own data member. The wrapper is registered as a known type so the
 * serializer can handle it. The schema import and export hooks either return null or pass their
 * input through unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.CodeDom;
using System.Reflection;
using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;


namespace IxbeDor.Insight.DataService.Code.InsightService
{
    /// <summary>
    /// Represents the surrogate responsible for translating ConnectionInformation objects to 
    /// ConnectionInformationWrap and the reverse. 
    /// </summary>
    class EncryptConnectionInfoDataContractSurrogate : IDataContractSurrogate
    {
        /// <summary>
        /// No extra schema data is attached to exported types or members.
        /// </summary>
        public object GetCustomDataToExport(Type clrType, Type dataContractType)
        {
            return null;
        }

        public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType)
        {
            return null;
        }

        /// <summary>
        /// Types are kept as they are at contract level; the substitution happens per object in
        /// GetObjectToSerialize and GetDeserializedObject.
        /// </summary>
        public Type GetDataContractType(Type type)
        {
            return type;
        }

        /// <summary>
        /// This is the form sent over the wire instead of a ConnectionInformation that has a
        /// connection string.
        /// </summary>
        [DataContract]
        class ConnectionInformationWrap
        {
            /// <summary>
            /// The source object is cloned so that clearing ConnectionString below touches only the
            /// copy being serialized, not the caller's object.
            /// </summary>
            public ConnectionInformationWrap(ConnectionInformation connectionInformation)
            {
                ConnectionInformation = connectionInformation.Clone();
                CryptedConnectionString = connectionInformation.CryptedConnectionString;
                ConnectionInformation.ConnectionString = null;
            }
            [DataMember]
            public ConnectionInformation ConnectionInformation { get; set; }
            [DataMember]
            public string CryptedConnectionString { get; set; }
            /// <summary>
            /// This rebuilds a fresh clone and puts CryptedConnectionString back on it; when
            /// ConnectionString ends up equal to CryptedConnectionString, the crypted copy is
            /// emptied.
            /// </summary>
            public ConnectionInformation GetDecryptConnectionInformation()
            {
                var connectionInformation = ConnectionInformation.Clone();
                connectionInformation.CryptedConnectionString = CryptedConnectionString;
                if (connectionInformation.ConnectionString == CryptedConnectionString)
                {
                    connectionInformation.CryptedConnectionString = String.Empty;//Освобождаем место в БД
                }
                return connectionInformation;
            }
        }

        /// <summary>
        /// Only wrappers are converted back; every other deserialized object is returned unchanged.
        /// </summary>
        public object GetDeserializedObject(object obj, Type targetType)
        {
            var encryptedConnectionInformation = obj as ConnectionInformationWrap;
            if (encryptedConnectionInformation != null)
            {
                return encryptedConnectionInformation.GetDecryptConnectionInformation();
            }
            return obj;
        }

        public void GetKnownCustomDataTypes(Collection<Type> customDataTypes)
        {
            // Add the ConnectionInformationWrap type to the list of known types.
            customDataTypes.Add(typeof(ConnectionInformationWrap));
        }

        /// <summary>
        /// Any ConnectionInformation whose ConnectionString is null, empty or equal to the
        /// configured export connection string is serialized as is, as is every object of another
        /// type.
        /// </summary>
        public object GetObjectToSerialize(object obj, Type targetType)
        {
            var connectionInformatio = obj as ConnectionInformation;
            if (connectionInformatio != null && !string.IsNullOrEmpty(connectionInformatio.ConnectionString) &&
                connectionInformatio.ConnectionString != WcfDataService.Config.ExportConnectionString)
            {        //Не изменять строку содержащую путь до временного файла архива при экспорте сборки
                obj = new ConnectionInformationWrap(connectionInformatio);
            }
            return obj;
        }

        /// <summary>
        /// Returning null means no existing CLR type is mapped on import.
        /// </summary>
        public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
        {
            return null;
        }

        public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit)
        {
            return typeDeclaration;
        }
    }

}
