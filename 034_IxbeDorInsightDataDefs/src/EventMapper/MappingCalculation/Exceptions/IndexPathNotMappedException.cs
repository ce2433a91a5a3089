using System;

namespace IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation.Exceptions
{
	/// <summary>
	/// Expection to be used when an <seealso cref="Process.IndexPath"/> has no correspondent <seealso cref="Guid"/>
	/// </summary>
	public class IndexPathNotMappedException : Exception
	{
		/// <summary>
		/// Index Path producing the error
		/// </summary>
        public readonly Process.IndexPath Path;

        /// <summary>
        /// Joins the Index of each path element with commas, so a path with indexes 2, 0 and 5
        /// reads "2,0,5"; an empty path gives an empty string.
        /// </summary>
        private static string indexPathStr(Process.IndexPath path)
        {
          var res = new System.Collections.Generic.List<string>(); 
          foreach (var p in path)
            res.Add(p.Index.ToString());

          return string.Join(",",res.ToArray());
        }
        
        /// <summary>
		/// Constructs the exception
		/// </summary>
		/// <param name="path"></param>
        public IndexPathNotMappedException(Process.IndexPath path) : base(string.Format("Index path not found: {0}",indexPathStr(path)))
		{
			Path = path;
		}
	}
}
