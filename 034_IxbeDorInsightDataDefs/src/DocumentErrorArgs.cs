using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A problem found in a document when it is changed or saved, with its level.
    /// </summary>
    public class DocumentErrorArgs : EventArgs
    {
        public DocumentErrorArgs(DocumentError errorOccuredIn, string message)
            : this(errorOccuredIn, message, EProblemLevel.Error)
        {
        }

        public DocumentErrorArgs(DocumentError errorOccuredIn, string message, EProblemLevel level)
        {
            ErrorOccuredIn = errorOccuredIn;
            DefaultMessage = message;
            Level = level;
        }

        /// <summary>
        /// The operation the problem was found in.
        /// </summary>
        public DocumentError ErrorOccuredIn { get; }

        /// <summary>
        /// The message as given, without what derived errors add to ToString.
        /// </summary>
        public string DefaultMessage { get; }

        public EProblemLevel Level { get; }

        /// <summary>
        /// An error found when saving.
        /// </summary>
        public static DocumentErrorArgs CreateSave(string message, EProblemLevel level = EProblemLevel.Error)
        {
            return new DocumentErrorArgs(DocumentError.Save, message, level);
        }

        public override string ToString()
        {
            return DefaultMessage;
        }
    }
}
