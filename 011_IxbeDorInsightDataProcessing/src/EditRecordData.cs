/*
 * A data-contract payload for saving edits to one record document: a required document reference,
 * a mutable list of serializable row edits, and a logging flag. Callers create it with the
 * document and then fill Rows in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing {
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  [DebuggerDisplay("Document = {" + nameof(Document) + ".Name}, #Rows = {" + nameof(Rows) + ".Count}")]
  public sealed class EditRecordData {

    /// <summary>
    /// The document is required; a null reference throws at once.
    /// </summary>
    public EditRecordData(DocumentReference<RecordDocument> document) {
      if (document == null) throw new ArgumentNullException(nameof(document));

      this.document = document;
    }

    [DataMember(Name = nameof(Document), IsRequired = true)]
    private readonly DocumentReference<RecordDocument> document;
    public DocumentReference<RecordDocument> Document => document;

    /// <summary>
    /// The list is created with the instance and exposed as is; callers add rows through Rows, not
    /// by replacing it.
    /// </summary>
    [DataMember(Name = nameof(Rows), IsRequired = true)]
    private readonly IList<EditRowData> rows = new List<EditRowData>();
    public IList<EditRowData> Rows => rows;

    [DataMember]
    public bool IsLoggingEnabled { get; set; }
  }
}
