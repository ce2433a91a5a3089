/*
 * Writes the details of a published batch class to the BatchClassDetails table once per publish
 * Guid. Save turns the publish into a PublishEvent and, under a lock, checks a static dictionary
 * of Guids already written. For a new Guid it fills the shared writer's buffers with one row for
 * the batch class and one per document class, folder class, field type, assigned user and assigned
 * group. It writes them in a single committed transaction and only then records the Guid. A failed
 * write is logged and leaves the Guid unrecorded, so a later Save of the same publish tries again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;

namespace PADService
{
    public class PublishBatchClassDetails
    {
        /// <summary>
        /// Guids already written, mapped to their events; created lazily on the first successful
        /// write.
        /// </summary>
        static Dictionary<Guid, PublishEvent> _published = null;
        static object _lockFlag = new object();

        /// <summary>
        /// One writer for all calls; its buffers are shared, so they are only cleared and refilled
        /// while _lockFlag is held.
        /// </summary>
        static InsightDataDB.Writer PublishBatchClassDetailsWriter = new InsightDataDB.Writer(RALNETORTable.BatchClassDetails, null);

        /// <summary>
        /// Stored as the integer ChildType of each row, starting at 1 for the batch-class row,
        /// whose ChildName is empty.
        /// </summary>
        enum KCStatsChildType
        {
            BatchClassName=1,
            DocumentClassName,
            FolderClassName,
            FieldTypeName,
            AssignedUser,
            AssignedGroup,
        }

        /// <summary>
        /// The PublishEvent is built before the lock and outside the try, so anything its
        /// constructor throws, such as two document classes with the same name, reaches the caller
        /// and nothing is written. Every row from one call carries the same PublishDate, the
        /// event's UTC receive time.
        /// </summary>
        public static void Save(Publish publish)
        {
            if( null == publish )
            {
                // Happens from time to time
                return;
            }

            // Save the most current update of this
            PublishEvent publishEvent = new PublishEvent(publish, DateTime.UtcNow);

            // Syncronize updates to the dictionary. They are going to be handled on single thread, 
            // but just in case ...
            lock(_lockFlag)
            { 
                // This code never removed the publish event from published
                if( null == _published || !_published.ContainsKey(publish.Guid) )
                {
                    // Clear the buffers (queued up to be written)
                    PublishBatchClassDetailsWriter.ClearBuffers();

                    // Add the new values
                    Publish2100 pub2100 = publish as Publish2100;
                    // Only Publish2100 carries the child lists. Any other publish buffers nothing,
                    // but the write and commit below still run, and if they succeed its Guid is
                    // recorded, so a later Save with that Guid is skipped.
                    if ( null != pub2100)
                    {
                        PublishBatchClassDetailsWriter.ClearBuffers();

                        // Add the batch class name
                        PublishBatchClassDetailsWriter.Buffer(new PublishBatchClassRecord()
                        {
                            BCName = publish.BatchClass,
                            ChildName = "",
                            ChildType = (int)KCStatsChildType.BatchClassName,
                            PublishDate = publishEvent.ReceivedTime
                        });

                        // Add the document class names
                        foreach (DocumentClass dc in pub2100.Classes)
                        {
                            // Example: two document classes, one folder class, three field types,
                            // no users and one group give 1 + 2 + 1 + 3 + 0 + 1 = 8 rows.
                            PublishBatchClassDetailsWriter.Buffer(new PublishBatchClassRecord()
                            {
                                BCName = publish.BatchClass,
                                ChildName = dc.Class,
                                ChildType = (int)KCStatsChildType.DocumentClassName,
                                PublishDate = publishEvent.ReceivedTime
                            });
                        }

                        // Add the folder class names
                        foreach (string fName in pub2100.FolderClassName)
                        {
                            PublishBatchClassDetailsWriter.Buffer(new PublishBatchClassRecord()
                            {
                                BCName = publish.BatchClass,
                                ChildName = fName,
                                ChildType = (int)KCStatsChildType.FolderClassName,
                                PublishDate = publishEvent.ReceivedTime
                            });
                        }

                        // Add the field type names
                        foreach (string ftName in pub2100.FieldTypeName)
                        {
                            PublishBatchClassDetailsWriter.Buffer(new PublishBatchClassRecord()
                            {
                                BCName = publish.BatchClass,
                                ChildName = ftName,
                                ChildType = (int)KCStatsChildType.FieldTypeName,
                                PublishDate = publishEvent.ReceivedTime
                            });
                        }

                        // Add the assigned users
                        foreach (string aUser in pub2100.AssignedUsers)
                        {
                            PublishBatchClassDetailsWriter.Buffer(new PublishBatchClassRecord()
                            {
                                BCName = publish.BatchClass,
                                ChildName = aUser,
                                ChildType = (int)KCStatsChildType.AssignedUser,
                                PublishDate = publishEvent.ReceivedTime
                            });
                        }

                        // Add the assigned groups
                        foreach (string aGroup in pub2100.AssignedGroups)
                        {
                            PublishBatchClassDetailsWriter.Buffer(new PublishBatchClassRecord()
                            {
                                BCName = publish.BatchClass,
                                ChildName = aGroup,
                                ChildType = (int)KCStatsChildType.AssignedGroup,
                                PublishDate = publishEvent.ReceivedTime
                            });
                        }
                    }
                    else
                    {
                        Log.Warning("Batch class was published by old WFA version");
                    }

                    // Now, write that to the database
                    try
                    {
                        using (IDbConnection conn = sql.Connection(Setting.InsightData))
                        {
                            using (IDbTransaction tran = sql.Transaction(conn))
                            {
                                // The Guid is added only after Commit returns, so a failure
                                // anywhere in the write leaves it unrecorded and goes to the catch
                                // below.
                                PublishBatchClassDetailsWriter.Write(tran);
                                tran.Commit();

                                if ( null == _published )
                                {
                                    _published = new Dictionary<Guid, PublishEvent>();
                                }
                                _published.Add(publish.Guid, publishEvent);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to save published batch class details");
                    }
                }
            }
        }

        /// <summary>
        /// Per-Guid summary of a publish: its receive time, batch class, the WFAOnBatchDelete flag
        /// and, for each document class, its set of field names.
        /// </summary>
        private class PublishEvent
        {
            public DateTime ReceivedTime;
            public Guid Guid;
            public string BatchClass;
            public bool WFAOnBatchDelete;
            public Dictionary<string, HashSet<string>> Classes = new Dictionary<string, HashSet<string>>();

            public PublishEvent() { }

            /// <summary>
            /// WFAOnBatchDelete is read only from a Publish2002 and is false otherwise. A document
            /// class is dropped when it has no fields, a blank name or only blank fields; when
            /// blank and non-blank fields are mixed, only the non-blank ones are kept, e.g. {"A",
            /// "", "B", "A"} becomes {"A", "B"}, with the HashSet collapsing the repeat.
            /// Dictionary.Add throws if two kept classes share a name.
            /// </summary>
            public PublishEvent(Publish p, DateTime receivedTime)
            {
                ReceivedTime = receivedTime;
                Guid = p.Guid;
                BatchClass = p.BatchClass;
                Publish2002 p2 = p as Publish2002;
                WFAOnBatchDelete = (null == p2 ? false : p2.WFAOnBatchDelete);
                foreach (DocumentClass dc in p.Classes)
                {
                    if (dc.Fields == null || dc.Fields.Length == 0 || string.IsNullOrWhiteSpace(dc.Class))
                    {
                        // Ignore the class
                    }
                    else
                    {
                        string[] fields = dc.Fields;
                        bool hasEmptyString = false;
                        bool hasNonEmptyString = false;
                        foreach (string s in fields)
                        {
                            if (string.IsNullOrWhiteSpace(s))
                            {
                                hasEmptyString = true;
                            }
                            else
                            {
                                hasNonEmptyString = true;
                            }
                        }

                        // False only when every field is blank.
                        if (hasEmptyString == false || hasNonEmptyString)
                        {
                            Classes.Add(dc.Class, new HashSet<string>(hasEmptyString && hasNonEmptyString ?
                                fields.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray() : fields));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row buffered into the writer; its field names match the BCName, ChildName, ChildType and
        /// PublishDate constants in RALNETORColumn.
        /// </summary>
        private class PublishBatchClassRecord
        {
            public string BCName;
            public string ChildName;
            public int ChildType;
            public DateTime PublishDate;
        }
    }
}
