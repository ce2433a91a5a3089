/*
 * Extension helpers for finding documents by reference, reading a holder's time dimension item,
 * checking whether a light record document can be edited, and converting between documents and
 * references. Each lookup tries to match by Id first and falls back to matching by Name only when
 * no Id matches. Dereference throws a descriptive exception when a reference cannot be resolved to
 * the requested type. As and Is answer the same question but return null or false instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public static class DocumentsExtensions
    {
        /// <summary>
        /// If no item has the reference's Id, it matches by Name. The final First throws
        /// InvalidOperationException when the name also matches nothing, unlike the FirstOrDefault
        /// overloads below.
        /// </summary>
        public static T First<T>(this ICollection<T> source, DocumentReference<T> reference)
            where T : class, IIdentifiable
        {
            return source.FirstOrDefault(doc => doc.Id == reference.Id)
                   ?? source.First(doc => doc.Name == reference.Name);
        }

        /// <summary>
        /// Takes the untyped base reference, so it works for any reference kind. Returns null when
        /// neither the Id nor the Name matches.
        /// </summary>
        public static T FirstOrDefault<T>(this ICollection<T> source, DocumentReferenceBase reference)
            where T : class, IIdentifiable
        {
            return source.FirstOrDefault(doc => doc.Id == reference.Id)
                   ?? source.FirstOrDefault(doc => doc.Name == reference.Name);
        }

        /// <summary>
        /// Uses the same Id-then-Name order as the overloads above, for InsightObject references.
        /// </summary>
        public static T FirstOrDefault<T>(this ICollection<T> source, InsightObjectReference<T> reference)
            where T : InsightObject
        {
            return source.FirstOrDefault(insightObject => insightObject.Id == reference.Id)
                   ?? source.FirstOrDefault(insightObject => insightObject.Name == reference.Name);
        }

        /// <summary>
        /// The logic is identical to the IDimensionItemsHolder overload below, applied to
        /// ITimedDimensionHolder.
        /// </summary>
        public static DimensionItem Time(this ITimedDimensionHolder source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            var key = source.TimeDimensionId;

            // The indexer is reached only after Contains confirms the key. Returns null for a null
            // or empty key, a null Items collection, or a key that is not present.
            return (string.IsNullOrEmpty(key) || source.Items == null || !source.Items.Contains(key))
                ? null
                : source.Items[key];
        }

        /// <summary>
        /// The holder's time dimension (the item TimeDimensionId names), or null.
        /// </summary>
        public static DimensionItem Time(this IDimensionItemsHolder source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            var key = source.TimeDimensionId;

            return (string.IsNullOrEmpty(key) || source.Items == null || !source.Items.Contains(key))
                ? null
                : source.Items[key];
        }

        /// <summary>
        /// True only when the save mode is Save or Overwrite and the items include at least one
        /// editable item and at least one key field. These need not be the same item. For example,
        /// with items [editable non-key, non-editable key], both flags are set on the second item
        /// and the method returns true.
        /// </summary>
        public static bool CanEdit(this LightRecordDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            // Any other saving mode rejects editing before the items are looked at.
            switch (document.SaveEventToRepository)
            {
                case EEventSavingMode.Save:
                case EEventSavingMode.Overwrite:
                    break;
                default:
                    return false;
            }

            bool foundEditable = false;
            bool foundKeyField = false;
            foreach (var d in document.Items)
            {
                if (d.IsEditable)
                    foundEditable = true;
                if (d.KeyField)
                    foundKeyField = true;

                // Returns as soon as both conditions are met, so the remaining items are skipped.
                if (foundEditable && foundKeyField)
                    return true;
            }

            return false;
        }

        public static DocumentReference<T> AsReference<T>(this T document)
            where T : class, IIdentifiable
        {
            if (document == null)
                throw new ArgumentNullException("document");

            return new DocumentReference<T>(document);
        }

        /// <summary>
        /// The optional document is used only to name the containing document in the error
        /// messages. There are three failure cases: a null reference, a reference whose Document is
        /// null, and a Document that is not a T.
        /// </summary>
        public static T Dereference<T>(this DocumentReferenceBase reference, DocumentBase document = null)
            where T : class
        {
            if (reference == null)
            {
                string argEror;
                if (document != null)
                    argEror = string.Format("Reference on document \"{0}\" ({1}) does not specified.", document.Name, document.Id);
                else
                    argEror = "Reference on document does not specified.";

                throw new ArgumentNullException(argEror, "reference");
            }

            if (reference.Document == null)
            {
                string argEror;
                if (document != null)
                    argEror = string.Format("Referenced document in document \"{0}\" ({1}) does not specified.", document.Name, document.Id);
                else
                    argEror = "Referenced document does not specified.";

                throw new ArgumentException(argEror, "reference");
            }

            var typedDocument = reference.Document as T;
            if (typedDocument == null)
            {
                string argEror;
                if (document != null)
                    argEror = string.Format("Reference \"{0}\" ({1}) in document \"{2}\" ({3}) is not \"{4}\".", reference.Name, reference.Id,
                        document.Name, document.Id, typeof(T));
                else
                    argEror = string.Format("Reference \"{0}\" ({1}) is not \"{2}\".", reference.Name, reference.Id, typeof(T));

                throw new ArgumentException(argEror, "reference");
            }

            return typedDocument;
        }

        /// <summary>
        /// Never throws: returns null for a null reference, a null Document, or a Document of
        /// another type.
        /// </summary>
        public static T As<T>(this DocumentReferenceBase reference)
            where T : class
        {
            if (reference == null)
                return null;
            return reference.Document as T;
        }

        public static bool Is<T>(this DocumentReferenceBase reference)
            where T : IIdentifiable
        {
            // The "is" test is false for a null Document, so the method returns true only when a
            // document is present and is a T.
            return reference != null && reference.Document is T;
        }
    }
}
