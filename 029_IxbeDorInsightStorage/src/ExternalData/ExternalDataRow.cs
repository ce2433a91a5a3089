using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;

namespace IxbeDor.Insight.Storage.ExternalData
{
    /// <summary>
    /// A wrapper for a row of data that comes from an external source, such as a Db or a CDR file
    /// or an adapter.
    /// </summary>
    public class ExternalDataRow
    {
        /// <summary>
        /// Readonly fixes only the array reference; its elements can still be replaced.
        /// </summary>
        public readonly object[] Data;

        /// <summary>
        /// Private so rows are only built through Create, after mapping.
        /// </summary>
        private ExternalDataRow(object[] data)
        {
            Data = data;
        }

        public object this[int idx]
        {
            get
            {
                return Data[idx];
            }
        }

        /// <summary>
        /// Creates an external data row with the data provided. IF the provided mapper is null will return null.
        /// </summary>
        /// <param name="rawData">The data that came from the external source.</param>
        /// <param name="generatedMapper">Mapper to be used to transform the data.</param>
        public static ExternalDataRow Create(object[] rawData, BaseEventMapperGeneratedClass generatedMapper)
        {
            if (generatedMapper != null)
            {
                // Data holds the mapper's output rather than rawData, and the cast throws if
                // MapData returns anything but an object array.
                return new ExternalDataRow((object[])generatedMapper.MapData(rawData));
            }

            return null;
        }
    }   
}
