using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;

/*==========================================================================
 * help classes for building expanded dimensions
==========================================================================*/

namespace ScatterClusterAnalysis.Engine.ExpandedDimensions
{
    /// <summary>
    /// this analyzed dimension will only be in cluster analysis, it is a count aggregate, the new dimension will be generated from the list
    /// of expanded dimensions (split by existing dimension). Each expanded dimension will be counted.
    /// It may be a count per value in a dimension or value set.
    /// </summary>
    interface IAdditionalDimension // additional dimension is count (only sort of dimension)
    {
        /// <summary>
        ///  return the dimension value for a result row
        /// </summary>
        object GetValue(ResultRow aRealObject);

        /// <summary>
        /// The index is the position this new count dimension takes among the analysed dimensions;
        /// the objects are the ones whose values get counted.
        /// </summary>
        AnalyzedDimension CreateAnalyzedDimension(ClusterObject[] aObjects, int aIndex);
    }

    /// <summary>
    /// this is thought as a dimension, that goes beyond the available dimensions on server side. Sometimes it's not possible or easy to
    /// extract the levels through a dataextractor, thus this interface is meant as an extension of the dataextractor.
    /// Because path information is lost, it is necessary to store some info in the resultRow. The ResultRow will be retrieved and 
    /// processed in the module, where the expandeddatasource is filled to create a ResultRow   
    /// </summary>
    interface IExpandedDimension
    {
        /// <summary>
        /// Tells how many analysed dimensions this expansion adds, so callers can size the array
        /// passed to FillAnalyzedDimensions.
        /// </summary>
        int GetAnalyzedDimensionCount();

        /// <summary>
        /// One analysed object comes in and several may come out; the returned array replaces the
        /// single object.
        /// </summary>
        ClusterObject[] FillClusterObject(ClusterObject aClusterObject);

        /// <summary>
        /// The objects here are the expanded ones returned by FillClusterObject.
        /// </summary>
        void FillAnalyzedDimensions(AnalyzedDimension[] aAnalyzedDimensions, ClusterObject[] aObjects);
    }
}
