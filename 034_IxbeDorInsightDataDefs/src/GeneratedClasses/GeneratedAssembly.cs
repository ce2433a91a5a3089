/*
 * Stores compiled assembly bytes as documents in a repository and loads them back only when the
 * stored version matches this assembly's version. SaveAssembly stamps the current version and a
 * name looked up from the id table, or deletes the document when the bytes are null.
 * TryLoadAssembly returns null when the document is missing or its version differs. Both
 * repository calls run as AdministratorUser.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses
{
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category="Assembly")]
    public class GeneratedAssembly : DocumentBase
    {
        #region Variables
        
        private string version;
        private byte[] assemblyData;
        [DataMember]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }
        [DataMember]
        public byte[] AssemblyData
        {
            get { return assemblyData; }
            set { assemblyData = value; }
        }
        #endregion
        #region Constants
        private const string DocNameDatabaseMapper = "DatabaseMapper";
        #endregion
        #region GeneratedClassIds
        public static Guid DatabaseMapper = new Guid("7DADC1DA-C23F-4b65-9968-A1A173A40AF8");
        #endregion

        #region Helper methods

        private static string GetCurrentVersion()
        {
            return typeof(GeneratedAssembly).Assembly.GetName().Version.ToString();
        }

        #endregion //Helper methods

        #region Constructors
        private GeneratedAssembly(Guid id, byte[] assemblyBytes)
        {
            Version = GetCurrentVersion();
            AssemblyData = assemblyBytes;
            Id = id;
        }

        private GeneratedAssembly()
        {

        }
        #endregion
        #region StaticMethods
        public static void SaveAssembly(IDocumentStorage repository, Guid id, byte[] assemblyBytes)
        {
            if (assemblyBytes != null)
            {
                var assembly = new GeneratedAssembly(id, assemblyBytes);
                // The id must be a key in _docNameByID; any other id throws KeyNotFoundException
                // before anything is saved.
                assembly.Name = _docNameByID[id];
                repository.SaveDocument(assembly, new AdministratorUser());
            }
            else
            {
                // Null bytes remove the stored document instead of saving an empty one.
                repository.Delete(id, new AdministratorUser());
            }
        }

        public static Assembly TryLoadAssembly(IDocumentStorage repository, Guid id)
        {
            GeneratedAssembly assembly;
            if(repository.TryLoadDocument(id, out assembly))
            {
                // A version mismatch gives the same null result as a missing document.
                if(assembly.Version != GetCurrentVersion())
                {
                    return null;
                }
                return Assembly.Load(assembly.AssemblyData);
            }
            return null;
        }

        /// <summary>
        /// Static fields initialize in textual order, so DatabaseMapper above is already set when
        /// this table is built.
        /// </summary>
        private static Dictionary<Guid, string> _docNameByID = new Dictionary<Guid, string>
        {
            { DatabaseMapper, DocNameDatabaseMapper },
        };
        #endregion StaticMethods
    }
}
