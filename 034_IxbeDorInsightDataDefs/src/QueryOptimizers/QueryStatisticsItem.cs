/*
 * Holds statistics for one table: its name, row count, index names, normal and peak batch sizes
 * and a checked flag, for data binding. Each setter stores the value and then raises
 * PropertyChanged with the property's name, even when the new value equals the old one. The
 * event's backing field is marked NonSerialized, so binary serialization skips the subscribers,
 * and a deserialized copy starts with no handlers.
 */
using System;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.QueryOptimizers
{
    [Serializable]
    public class QueryStatisticsItem : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private string _tableName;
        public string TableName
        {
            get { return _tableName; }
            set
            {
                _tableName = value;
                OnPropertyChanged("TableName");
            }
        }

        private long _rowsCount;
        public long RowsCount
        {
            get { return _rowsCount; }
            set
            {
                _rowsCount = value;
                OnPropertyChanged("RowsCount");
            }
        }

        private string[] _indexes;
        public string[] Indexes
        {
            get { return _indexes; }
            set
            {
                // Notification fires only when the whole array is replaced; changing elements of
                // the current array in place raises nothing.
                _indexes = value;
                OnPropertyChanged("Indexes");
            }
        }

        private long _normalBatch;
        public long NormalBatch
        {
            get { return _normalBatch; }
            set
            {
                _normalBatch = value;
                OnPropertyChanged("NormalBatch");
            }
        }

        private long _peakBatch;
        public long PeakBatch
        {
            get { return _peakBatch; }
            set
            {
                _peakBatch = value;
                OnPropertyChanged("PeakBatch");
            }
        }
        private bool _checked;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                OnPropertyChanged("Checked");
            }
        }

        /// <summary>
        /// Virtual so subclasses can add to or suppress notifications; with no subscribers it does
        /// nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }


    }
}
