/*
 * Binds one configured cluster dimension definition to a record field, a caption and the column
 * position of its series in each result row. Time-grid flags and the series id are passed straight
 * through from the definition. IsCategory decides how a cell is read: categorical fields return
 * the raw cell value, with null turned into an empty string, while numeric and date fields go
 * through ResultExtensions.Result.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using System;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.DataDefs;

namespace ScatterClusterAnalysis.Engine
{
    public class Dimension
    {
        #region Fields

        private readonly ClusterDimensionDefinition _clusterDimensionDefinition;

        private readonly DimensionItem _field;

        private readonly string _caption;

        /// <summary>
        /// Position of the series in the seriesIds list given to Engine.Run, used to pick the cell
        /// from ResultRow.Values; it is not the analyzed-dimension index.
        /// </summary>
        private readonly int _index;

        #endregion Fields

        #region Constructors

        public Dimension(ClusterDimensionDefinition clusterDimensionDefinition, int index, DimensionItem field, string caption)
        {
            _clusterDimensionDefinition = clusterDimensionDefinition;
            _field = field;
            _caption = caption;
            _index = index;
        }

        #endregion Constructors

        #region Properties

        public bool IsPowerCalculatedByThisDimension
        {
            get
            {
                return _clusterDimensionDefinition.IsPowerCalculatedByThisDimension;
            }
        }

        public bool UseTimeGridInformation
        {
            get
            {
                return _clusterDimensionDefinition.UseTimeGridInformation;
            }
        }

        public bool TimeGridHours
        {
            get
            {
                return _clusterDimensionDefinition.TimeGridHours;
            }
        }

        public bool TimeGridDate
        {
            get
            {
                return _clusterDimensionDefinition.TimeGridDate;
            }
        }

        public bool TimeGridDayOfWeek
        {
            get
            {
                return _clusterDimensionDefinition.TimeGridDayOfWeek;
            }
        }

        public bool TimeGridWeekOfYear
        {
            get
            {
                return _clusterDimensionDefinition.TimeGridWeekOfYear;
            }
        }

        public DimensionItem Field
        {
            get
            {
                return _field;
            }
        }

        public Guid SeriesId
        {
            get
            {
                return _clusterDimensionDefinition.SeriesId;
            }
        }

        /// <summary>
        /// A field is categorical when it is flagged as such or bound to a translation table with a
        /// non-empty id; otherwise only the Int, Float and DateTime types count as numeric, so any
        /// other type is categorical.
        /// </summary>
        public bool IsCategory
        {
            get
            {
                if (_field.CategoryField || (_field.TranslationTable.Id() != Guid.Empty)) {
                    return true;
                }

                switch (_field.Type)
                {
                    case ETypeKind.Int:
                    case ETypeKind.Float:
                    case ETypeKind.DateTime:
                        return false;

                    default:
                        return true;
                }
            }
        }

        #endregion Properties

        #region Methods

        public object GetValue(ResultRow aRealObject)
        {
            if (IsCategory)
            {
                // Null categorical cells become an empty string, so every category value read here
                // is non-null.
                return (aRealObject.Values[_index].Value) ?? string.Empty;
            }

            return ResultExtensions.Result(aRealObject.Values[_index]);
        }

        public override string ToString()
        {
            return _caption;
        }

        #endregion Methods
    }
}
