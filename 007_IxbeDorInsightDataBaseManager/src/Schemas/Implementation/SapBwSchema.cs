namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.Sap;
    using Microsoft.AnalysisServices.AdomdClient;
    using DataBaseManager.Schemas.Mdx;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents an sap bw schema.
    /// </summary>
    ///
    public sealed class SapBwSchema : OlapSchemaBase
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        ///
        /// <param name="measure">The measure.</param>
        ///
        /// <returns>
        /// The type.
        /// </returns>

        protected override string GetType(PropertyCollection measure)
        {
            if (measure == null)
                throw new ArgumentNullException(nameof(measure));

            // If DATA_TYPE is present, the fallback type is "Float". Only when it is absent is
            // LEVEL_TYPE read instead, and the fallback becomes "String".
            Property dataType = measure.Find("DATA_TYPE");
            string td = "Float";

            if (dataType == null)
            {
                dataType = measure.Find("LEVEL_TYPE");
                td = "String";
            }

            // Neither property exists, so the fallback stays "String".
            if (dataType == null)
                return td;

            // In either branch, a value of 1 yields "DateTime" and anything else yields the
            // fallback. int.Parse throws FormatException if the property value is not an integer
            // string.
            if (int.Parse(dataType.Value.ToString()) == 1)
                return "DateTime";
            else
                return td;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        ///
        /// <param name="hierarchy">The hierarchy.</param>
        ///
        /// <returns>
        /// The name.
        /// </returns>

        protected override string GetName(Hierarchy hierarchy)
        {
            if (hierarchy == null)
                throw new ArgumentNullException(nameof(hierarchy));
            // The description is used as the display name instead of the hierarchy's Name.
            return hierarchy.Description;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        ///
        /// <param name="dimension">The dimension.</param>
        ///
        /// <returns>
        /// The name.
        /// </returns>

        protected override string GetName(Dimension dimension)
        {
            if (dimension == null)
                throw new ArgumentNullException(nameof(dimension));
            // The description is used as the display name instead of the dimension's Name.
            return dimension.Description;
        }

        /// <summary>
        /// Gets the cube name.
        /// </summary>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        ///
        /// <param name="cube">The cube.</param>
        ///
        /// <returns>
        /// The cube name.
        /// </returns>

        protected override string GetCubeName(CubeDef cube)
        {
            if (cube == null)
                throw new ArgumentNullException(nameof(cube));
            // The display name combines the description with the technical name, for example
            // Description "Sales" and Name "C1" give "Sales (C1)". This keeps cubes that share a
            // description distinct.
            return string.Format("{0} ({1})", cube.Description, cube.Name);
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        ///
        /// <param name="connection">The connection.</param>
        ///
        /// <returns>
        /// The key.
        /// </returns>

        protected override HashSet<string> GetKey(AdomdConnection connection)
        {
            // This schema supplies no keys. A new empty set is returned on every call, so callers
            // may modify it without affecting later calls.
            return new HashSet<string>() { };
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        ///
        /// <param name="measure">The measure.</param>
        ///
        /// <returns>
        /// The name.
        /// </returns>

        protected override string GetName(Measure measure)
        {
            if (measure == null)
                throw new ArgumentNullException(nameof(measure));
            // The description is used as the display name instead of the measure's Name.
            return measure.Description;
        }

        /// <summary>
        /// Gets the key levels.
        /// </summary>
        ///
        /// <param name="connection">The connection.</param>
        ///
        /// <returns>
        /// The key levels.
        /// </returns>

        protected override HashSet<string> GetKeyLevels(AdomdConnection connection)
        {
            // No key levels are supplied. As with GetKey, a new empty set is returned on each
            // call.
            return new HashSet<string>() { };
        }

        /// <summary>
        /// Gets the type of the measure.
        /// </summary>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        ///
        /// <param name="measure">The measure.</param>
        ///
        /// <returns>
        /// The measure type.
        /// </returns>

        protected override string GetMeasureType(PropertyCollection measure)
        {
            if (measure == null)
                throw new ArgumentNullException(nameof(measure));

            // The textual codes are tested before int.Parse because parsing one of them would
            // throw. Any other value that is not an integer string throws FormatException, and any
            // integer other than 3 falls through to "Float".
            string type = measure.Find("DATA_TYPE").Value.ToString();

            if (type == "FLTP")
                return "Float";
            else if (type == "INT4")
                return "Int";
            else if (type == "DATS")
                return "DateTime";
            else if (type == "TIMS")
                return "TimeSpan";
            else if (int.Parse(type) == 3)
                return "Int";
            else
                return "Float";
        }

        /// <summary>
        /// Gets the cube matadata.
        /// </summary>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        ///
        /// <param name="connectionInfo">Information describing the connection.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="cube">The cube.</param>
        /// <param name="keyLevels">The key levels.</param>
        ///
        /// <returns>
        /// The cube matadata.
        /// </returns>

        protected override OlapDBTable GetCubeMatadata(ConnectionInformation connectionInfo, AdomdConnection connection, CubeDef cube, HashSet<string> keyLevels)
        {
            if (connectionInfo == null)
                throw new ArgumentNullException(nameof(connectionInfo));

            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            if (cube == null)
                throw new ArgumentNullException(nameof(cube));

            if (keyLevels == null)
                throw new ArgumentNullException(nameof(keyLevels));

            // The base builds the common cube metadata first, and only then are the SAP variables
            // attached to it.
            var cubeMetadata = base.GetCubeMatadata(connectionInfo, connection, cube, keyLevels);

            var mdSchemaDiscoverer = new AdomdSchemaDiscoverer(connection);
            // ToList reads all the variables now, while the connection is known to be open, rather
            // than deferring the read until the list is enumerated. The variables are looked up by
            // the cube's Name, not its Description.
            cubeMetadata.SapVariables = SapVariablesReader.Read(cube.Name, mdSchemaDiscoverer).ToList();

            return cubeMetadata;
        }
    }
}
