/*
 * Holds one update step: its source and destination version strings, the method to invoke, the
 * object to invoke it on, and optional flags and document categories.
 */
namespace IxbeDor.Insight.DatabaseUpdater.Core
{
    using System.Reflection;

    public class DBVersionDescriptor
    {
        private string[] _categories;
        private string _destinationVersion;
        private bool _isXml;
        private bool _skipIfNoData;
        private string _sourceVersion;
        private MethodInfo _updateScript;
        /// <summary>
        /// Only the four-argument constructor sets this. Instance has no setter, so the
        /// parameterless constructor leaves it null.
        /// </summary>
        private object _instance;

        public DBVersionDescriptor()
        {
        }

        /// <summary>
        /// This constructor leaves Categories, IsXML and SkipIfNoData at null and false, so they
        /// must be assigned through their setters.
        /// </summary>
        public DBVersionDescriptor(string aSourceVersion, string aDestinationVersion, MethodInfo aMethodWithScript, object instance)
        {
            this._sourceVersion = aSourceVersion;
            this._instance = instance;
            this._destinationVersion = aDestinationVersion;
            this._updateScript = aMethodWithScript;
        }

        public bool IsXML
        {
            get { return _isXml; }
            set { _isXml = value; }
        }

        public object Instance
        {
            get
            {
                return _instance;
            }
        }

        public string[] Categories
        {
            get
            {
                // The getter returns the stored array itself, so changes to its elements are seen
                // by every holder of this descriptor.
                return _categories;
            }
            set { _categories = value; }
        }

        public string SourceVersion
        {
            get { return _sourceVersion; }
            set { _sourceVersion = value; }
        }
        public string DestinationVersion
        {
            get { return _destinationVersion; }
            set { _destinationVersion = value; }
        }
        public bool SkipIfNoData
        {
            get { return _skipIfNoData; }
            set { _skipIfNoData = value; }
        }
        public MethodInfo UpdateScript
        {
            get { return _updateScript; }
            set { _updateScript = value; }
        }
    }
}
