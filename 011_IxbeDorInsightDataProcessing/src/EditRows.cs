/*
 * Holds one batch of row edits for a single document, together with the user filter values that
 * apply to it. The constructor copies the rows into a read-only list and replaces null filters
 * with the shared empty instance, so both properties are non-null afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace IxbeDor.Insight.DataProcessing {
  [DebuggerDisplay("DocumentId = {" + nameof(DocumentId) + "}, #Rows = {" + nameof(Rows) + ".Count}")]
  public sealed class EditRows {
    private static readonly ReadOnlyCollection<EditRow> EmptyRows = Sequence.EmptyReadOnlyList<EditRow>();

    /// <summary>
    /// Rows are required; userFilters may be null.
    /// </summary>
    public EditRows(ObjectId documentId, ReadOnlyUserFilterValues userFilters, [NotNull] IEnumerable<EditRow> rows) {
      if (rows is null) throw new ArgumentNullException(nameof(rows));

      this.DocumentId = documentId;
      this.UserFilters = userFilters ?? ReadOnlyUserFilterValues.Empty;
      // ToList takes a snapshot of the sequence, so later changes to the source collection do not
      // alter Rows.
      this.Rows = rows.ToList().AsReadOnly();
    }

    public ObjectId DocumentId { get; }

    /// <summary>Never null, can be refer to <see cref="ReadOnlyUserFilterValues.Empty">empty</see>.</summary>
    public ReadOnlyUserFilterValues UserFilters { get; }

    /// <summary>Collection of edits to perform.</summary>
    [NotNull]
    public ReadOnlyCollection<EditRow> Rows { get; }
  }
}
