/*
 * Orders result rows by the time of the drilldown at one fixed index, using the default nullable
 * comparer, so rows with no time sort before dated ones. The non-generic overload also takes a
 * boxed DateTime, so a row can be compared with a plain date.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node {
    internal sealed class ResultRowsComparer : IComparer<ResultRow>, IComparer {
        public ResultRowsComparer(int dateDrillDownIndex) {
            DateDrilldownIndex = dateDrillDownIndex;
        }

        public int Compare(ResultRow x, ResultRow y) {
            return Comparer<DateTime?>.Default.Compare(x.DrillDowns[DateDrilldownIndex].Time, y.DrillDowns[DateDrilldownIndex].Time);
        }

        public int Compare(object x, object y) {
            // A ResultRow gives its drilldown time and a DateTime is used as is; any other object
            // becomes null.
            var xTime = (x as ResultRow)?.DrillDowns[DateDrilldownIndex].Time ?? (x as DateTime?);
            var yTime = (y as ResultRow)?.DrillDowns[DateDrilldownIndex].Time ?? (y as DateTime?);
            return Comparer<DateTime?>.Default.Compare(xTime, yTime);
        }

        private int DateDrilldownIndex {
            get;
            set;
        }
    }
}
