/*
 * Exposes this assembly's localized strings as static members. Each member passes a fixed key to
 * GetString, which looks the key up once through a ResourceManager, caches the result in a shared
 * Hashtable and falls back to the key itself when no text is found. EXCEPTION_DocumentNotFound
 * also fills placeholders through the private formatting overload. The cache keeps one text per
 * key for the life of the process, whatever UI culture later calls run under.
 */
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Collections;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// This class provides strong typed interface to the string resources of this assembly.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class RM
    {
        /// <summary>
        /// Reads string resources from this assembly's "IxbeDor.Insight.DataDefs.Resource" set for
        /// the current UI culture.
        /// </summary>
        private static global::System.Resources.ResourceManager Instance = new global::System.Resources.ResourceManager("IxbeDor.Insight.DataDefs.Resource", typeof(IxbeDor.Insight.DataDefs.RM).Assembly);
        /// <summary>
        /// Shared by both GetString overloads and keyed by resource id. Hashtable allows many
        /// readers alongside one writer, which is why reads run outside the lock and only Add is
        /// locked. Values are stored without a culture, so the text cached on a key's first read,
        /// under that thread's CurrentUICulture, is returned to every later caller. A null key
        /// makes ContainsKey throw ArgumentNullException.
        /// </summary>
        static Hashtable _dictionary = new Hashtable();
        #region Constructor
        /// <summary>
        /// Private so the class is never instantiated; every member is static.
        /// </summary>
        private RM()
        {
        }
        #endregion

        /// <summary>
        /// Double-checked caching: the first check skips the lock once an id is cached; the second
        /// check inside the lock stops two threads from both calling Add, which would throw on a
        /// duplicate key. A missing resource (or a missing string table) is cached as null and returned
        /// as its id.
        /// </summary>
        public static string GetString(string resourceId)
        {
            if (!_dictionary.ContainsKey(resourceId))
            {
                lock (_dictionary.SyncRoot)
                {
                    if (!_dictionary.ContainsKey(resourceId))
                    {
                        _dictionary.Add(resourceId, Lookup(resourceId));
                    }
                }
            }
            // The cast cannot fail because only Lookup results, a string or null, are stored.
            return (string)_dictionary[resourceId] ?? resourceId;
        }

        /// <summary>
        /// Same caching as the public overload, then fills {0}, {1}... placeholders from objects;
        /// string.Format throws if the text names more placeholders than objects supplies. A
        /// missing text gives the id followed by the objects.
        /// </summary>
        private static string GetString(string resourceId, params object[] objects)
        {
            // Only the unformatted text is cached; formatting runs on every call, so the same key
            // gives different results for different objects.
            if (!_dictionary.ContainsKey(resourceId))
            {
                lock (_dictionary.SyncRoot)
                {
                    if (!_dictionary.ContainsKey(resourceId))
                    {
                        _dictionary.Add(resourceId, Lookup(resourceId));
                    }
                }
            }
            string res = (string)_dictionary[resourceId];
            if (res == null)
            {
                // With no text, a call for "EXCEPTION_DocumentNotFound" with id 42 gives
                // "EXCEPTION_DocumentNotFound: 42", so the argument still shows.
                return objects == null || objects.Length == 0
                    ? resourceId
                    : resourceId + ": " + string.Join(", ", objects);
            }
            // For a text such as "Document {0} not found" and objects {42}, the result is
            // "Document 42 not found". Braces in the text that are not doubled as {{ or }} make
            // string.Format throw FormatException.
            return string.Format(res, objects);
        }

        /// <summary>
        /// The text of resourceId in the current UI culture. The string table
        /// (IxbeDor.Insight.DataDefs.Resource) is not part of the sources this assembly is built
        /// from; without it, or without the id in it, the id itself stands for the text, so a
        /// message names what happened instead of the lookup throwing
        /// MissingManifestResourceException.
        /// </summary>
        private static string Lookup(string resourceId)
        {
            try
            {
                // ResourceManager.GetString returns null when the table exists but lacks the id,
                // and that null is cached the same way as a missing table. A resource that is not
                // a string makes it throw InvalidOperationException, which is not caught. Because
                // Add is then never reached, nothing is cached and the next call tries again.
                return Instance.GetString(resourceId);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }


        #region Strings



        /// <summary>
        /// Every property below calls the one-argument GetString, so only the first read of each
        /// key reaches the ResourceManager; later reads are Hashtable lookups.
        /// </summary>
        public static string NodeAreasGroupText
    {
        get
        {
            return GetString("NodeAreasGroupText");

        }
    }
  

    /// <summary>
    /// The key is the string literal, not the property name. The two match throughout this region,
    /// so renaming a property changes no text, while editing a literal changes which entry is read.
    /// </summary>
    public static string EXC_XmlSerializerCantReadInt
    {
        get
        {
            return GetString("EXC_XmlSerializerCantReadInt");

        }
    }
  

    public static string EXC_XmlSerializerCantReadGuid
    {
        get
        {
            return GetString("EXC_XmlSerializerCantReadGuid");

        }
    }
  

    public static string EXCEPTION_CantReadResourceNodeValue
    {
        get
        {
            return GetString("EXCEPTION_CantReadResourceNodeValue");

        }
    }
  

    public static string EXC_CantGettingEntityByName
    {
        get
        {
            return GetString("EXC_CantGettingEntityByName");

        }
    }
  

    public static string EXCEPTION_CantReadEventNodeValue
    {
        get
        {
            return GetString("EXCEPTION_CantReadEventNodeValue");

        }
    }


    /// <summary>
    /// The only member routed through the formatting overload. With a text like "Document {0} not
    /// found" and id 7 it returns "Document 7 not found". id becomes a single params element, so a
    /// null id is formatted as an empty string rather than being taken as a missing array.
    /// </summary>
    public static string EXCEPTION_DocumentNotFound(object id)
    {
        return GetString("EXCEPTION_DocumentNotFound", id);
    }
  

    public static string EXC_DoesntSupportITreeNode
    {
        get
        {
            return GetString("EXC_DoesntSupportITreeNode");

        }
    }
  

    public static string UnknownShapeTypeException
    {
        get
        {
            return GetString("UnknownShapeTypeException");

        }
    }
  

    public static string ReadElementStringException
    {
        get
        {
            return GetString("ReadElementStringException");

        }
    }
  

    public static string EXC_UnableFormedUniqueName
    {
        get
        {
            return GetString("EXC_UnableFormedUniqueName");

        }
    }
  

    /// <summary>
    /// Without a string table this returns "NodeStateSelected" itself, so callers show the key in
    /// place of the text.
    /// </summary>
    public static string NodeStateSelected
    {
        get
        {
            return GetString("NodeStateSelected");

        }
    }
  

    public static string EXC_UnableToSaveATProperty
    {
        get
        {
            return GetString("EXC_UnableToSaveATProperty");

        }
    }
  

    /// <summary>
    /// ResourceManager matches keys case-sensitively by default, so the table entry must be spelled
    /// exactly as this literal.
    /// </summary>
    public static string NodeStateStandart
    {
        get
        {
            return GetString("NodeStateStandart");

        }
    }
  

    public static string CloneNodePrefix
    {
        get
        {
            return GetString("CloneNodePrefix");

        }
    }
  

    public static string NewButtonText
    {
        get
        {
            return GetString("NewButtonText");

        }
    }
  

    public static string EXC_XmlSerializerCantReadFieldType
    {
        get
        {
            return GetString("EXC_XmlSerializerCantReadFieldType");

        }
    }
  

    /// <summary>
    /// Texts read through the one-argument overload are not formatted: a {0} in this entry comes
    /// back as written, for the caller to fill.
    /// </summary>
    public static string MaximumNodesNumber
    {
        get
        {
            return GetString("MaximumNodesNumber");

        }
    }
  

    public static string RunNodeEditorCommand
    {
        get
        {
            return GetString("RunNodeEditorCommand");

        }
    }
  

    public static string EXCEPTION_CantReadEntityNode
    {
        get
        {
            return GetString("EXCEPTION_CantReadEntityNode");

        }
    }
  

    public static string InfoAreaName
    {
        get
        {
            return GetString("InfoAreaName");

        }
    }
  

    /// <summary>
    /// A first read of any key takes the lock on the whole table, and Lookup runs inside it, so
    /// first reads of different keys on different threads run one at a time; cached reads never
    /// lock.
    /// </summary>
    public static string EXC_UnableToLoadProcess
    {
        get
        {
            return GetString("EXC_UnableToLoadProcess");

        }
    }
  

    public static string EXCEPTION_CantLoadTypes
    {
        get
        {
            return GetString("EXCEPTION_CantLoadTypes");

        }
    }
  

    public static string EXC_UnableToAddedChild
    {
        get
        {
            return GetString("EXC_UnableToAddedChild");

        }
    }
  

    public static string EXC_XMLSerializerCantWriteBool
    {
        get
        {
            return GetString("EXC_XMLSerializerCantWriteBool");

        }
    }
  

    public static string MESSAGE_NotSupported
    {
        get
        {
            return GetString("MESSAGE_NotSupported");

        }
    }
  

    public static string EXC_FieldTypeCouldNotAccepted
    {
        get
        {
            return GetString("EXC_FieldTypeCouldNotAccepted");

        }
    }
  

    public static string IconAreaName
    {
        get
        {
            return GetString("IconAreaName");

        }
    }
  

    public static string EXC_XMLSerializerCantWriteRefType
    {
        get
        {
            return GetString("EXC_XMLSerializerCantWriteRefType");

        }
    }
  

    public static string EXC_UnableToLoadATProperty
    {
        get
        {
            return GetString("EXC_UnableToLoadATProperty");

        }
    }
  

    public static string AllNodesLableText
    {
        get
        {
            return GetString("AllNodesLableText");

        }
    }
  

    /// <summary>
    /// The spelling in the literal is part of the key; an entry spelled differently in the table is
    /// not found, and the key is returned in its place.
    /// </summary>
    public static string EXCEPTION_CantReadEventNodeArrtibuteValue
    {
        get
        {
            return GetString("EXCEPTION_CantReadEventNodeArrtibuteValue");

        }
    }
  

    public static string NodeDefaultName
    {
        get
        {
            return GetString("NodeDefaultName");

        }
    }
  

    public static string EXC_UnknownRefType
    {
        get
        {
            return GetString("EXC_UnknownRefType");

        }
    }
  

    public static string EXC_XMLSerializerCantReadSize
    {
        get
        {
            return GetString("EXC_XMLSerializerCantReadSize");

        }
    }
  

    public static string EXC_XmlSerializerCantReadRefType
    {
        get
        {
            return GetString("EXC_XmlSerializerCantReadRefType");

        }
    }
  

    public static string EXC_XmlSerializerCantReadBool
    {
        get
        {
            return GetString("EXC_XmlSerializerCantReadBool");

        }
    }
  

    public static string EXC_XMLSerializerCantWriteFieldType
    {
        get
        {
            return GetString("EXC_XMLSerializerCantWriteFieldType");

        }
    }
  

    public static string EXC_UnknownFieldType
    {
        get
        {
            return GetString("EXC_UnknownFieldType");

        }
    }
  

    public static string EXCEPTION_UnableToLoadSchema
    {
        get
        {
            return GetString("EXCEPTION_UnableToLoadSchema");

        }
    }
  

    public static string DeleteButtonText
    {
        get
        {
            return GetString("DeleteButtonText");

        }
    }
  

    public static string EXC_InvalidValueTypeInProcessList
    {
        get
        {
            return GetString("EXC_InvalidValueTypeInProcessList");

        }
    }
  

    public static string NameAreaName
    {
        get
        {
            return GetString("NameAreaName");

        }
    }
  

    public static string EXCEPTION_CantReadResourceNodeArrtibuteValue
    {
        get
        {
            return GetString("EXCEPTION_CantReadResourceNodeArrtibuteValue");

        }
    }
  

    public static string MESSAGE_SuchDocumentIdIsExistsInListAlready
    {
        get
        {
            return GetString("MESSAGE_SuchDocumentIdIsExistsInListAlready");

        }
    }
  

    public static string NoneCorrectIndex
    {
        get
        {
            return GetString("NoneCorrectIndex");

        }
    }
  

    public static string EXCEPTION_UnableToSaveDocument
    {
        get
        {
            return GetString("EXCEPTION_UnableToSaveDocument");

        }
    }
  

    public static string CreateNewNodeCommand
    {
        get
        {
            return GetString("CreateNewNodeCommand");

        }
    }
  

    public static string ConvertStringToIntException
    {
        get
        {
            return GetString("ConvertStringToIntException");

        }
    }
  

    public static string EXC_XMLSerializerCantWriteInt
    {
        get
        {
            return GetString("EXC_XMLSerializerCantWriteInt");

        }
    }
  

    public static string SaveNodeExceptionMessage
    {
        get
        {
            return GetString("SaveNodeExceptionMessage");

        }
    }
  

    public static string EXCEPTION_CantReadEntityNodeArrtibuteValue
    {
        get
        {
            return GetString("EXCEPTION_CantReadEntityNodeArrtibuteValue");

        }
    }
  

    public static string EXCEPTION_UnableToSaveSchema
    {
        get
        {
            return GetString("EXCEPTION_UnableToSaveSchema");

        }
    }
  

    public static string CantConvertFromStringException
    {
        get
        {
            return GetString("CantConvertFromStringException");

        }
    }
  

    public static string EXC_XMLSerializerCantWriteSize
    {
        get
        {
            return GetString("EXC_XMLSerializerCantWriteSize");

        }
    }
  

    public static string EXC_LoadKPITypeError
    {
        get
        {
            return GetString("EXC_LoadKPITypeError");

        }
    }
  

    public static string NodeStateAttention
    {
        get
        {
            return GetString("NodeStateAttention");

        }
    }
  

    public static string LoadNodeExceptionMessage
    {
        get
        {
            return GetString("LoadNodeExceptionMessage");

        }
    }
  

    public static string EXCEPTION_CantLoadFile
    {
        get
        {
            return GetString("EXCEPTION_CantLoadFile");

        }
    }
  

    public static string EXCEPTION_CantAddReferenceToWord
    {
        get
        {
            return GetString("EXCEPTION_CantAddReferenceToWord");

        }
    }
  

    public static string UnknownLayoutTypeException
    {
        get
        {
            return GetString("UnknownLayoutTypeException");

        }
    }
  

    public static string LoadImageExceptionMessage
    {
        get
        {
            return GetString("LoadImageExceptionMessage");

        }
    }
  

    public static string EXC_XMLSerializerCantWriteGuid
    {
        get
        {
            return GetString("EXC_XMLSerializerCantWriteGuid");

        }
    }
  

    public static string EXC_XMLSerializerCantWritePathId
    {
        get
        {
            return GetString("EXC_XMLSerializerCantWritePathId");

        }
    }
  

    public static string MESSAGE_UnknwnType
    {
        get
        {
            return GetString("MESSAGE_UnknwnType");

        }
    }
  

    public static string EXC_UnableToSaveProcess
    {
        get
        {
            return GetString("EXC_UnableToSaveProcess");

        }
    }
  

    /// <summary>
    /// A missing table or key never makes a property throw; only a failure other than
    /// MissingManifestResourceException inside Lookup reaches the caller.
    /// </summary>
    public static string EXC_CannotAddNullValue
    {
        get
        {
            return GetString("EXC_CannotAddNullValue");

        }
    }
  

    public static string EXCEPTION_CantReadNodeArrtibuteValue
    {
        get
        {
            return GetString("EXCEPTION_CantReadNodeArrtibuteValue");

        }
    }
  

    public static string CloneButtonText
    {
        get
        {
            return GetString("CloneButtonText");

        }
    }
  

    public static string PreviewLableText
    {
        get
        {
            return GetString("PreviewLableText");

        }
    }
  

    public static string NodeEditorFormText
    {
        get
        {
            return GetString("NodeEditorFormText");

        }
    }
 


        #endregion
    }
}
