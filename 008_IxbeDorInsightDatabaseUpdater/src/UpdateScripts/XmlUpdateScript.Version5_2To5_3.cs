/*
 * Migrates stored XML documents for the 5.2 to 5.3 version range. Each public method is one
 * migration step: its attributes name the document categories and version range it applies to, and
 * it takes a list of XMLContainer, parses each document, edits it in place and writes it back with
 * SetXML before returning the same list. The chart steps form a chain: ConvertCharts calls
 * ConvertChart, which uses ConvertChartAppearance or ConvertCombineChart; these build views
 * through SaveChartView and CreateElement and assign drill-down ids through GetSecondDrillDowns.
 * The steps share the _xsi namespace, the chartAppearances lookup and LogErrorForContainer, but
 * they handle failures differently.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.ExtendedChart;
using log4net;
using ExtendedChartConverter = IxbeDor.Insight.DataDefs.Components.ExtendedChartConverter;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
	    #region Updates

	    /// <summary>
	    /// Updates DataLoadThreads node.
	    /// </summary>
	    /// <param name="containers">Configuration settigns to update.</param>
	    /// <returns>Updated configuration settings.</returns>
	    [XmlUpdate("Company.ConfigurationSettings")]
        [SQLUpdateScript("5.2.0.1849", "5.2.0.2245")]
		[XMLUpdateScript("5.2.0.1849", "5.2.0.2245")]
		[SkipIfNoData]
		public List<XMLContainer> SetDataLoadThreadConfig(List<XMLContainer> containers)
        {
            // Each container is handled on its own: a parse or edit failure is logged for that
            // container and the loop goes on with the next one.
            foreach (XMLContainer c in containers)
            {
                try
                {
                    XDocument d = XDocument.Parse(c.XML);
                    if (d.Root != null)
                    {
                        // Only documents without DataLoadThreadsMode are changed, and SetXML runs
                        // only then, so a second run leaves an already migrated document as it is.
                        XElement e = d.Root.Element("DataLoadThreadsMode");
                        if (e == null)
                        {
                            XElement f = d.Root.Element("MaxAdapterThreadsCount");
                            // A missing MaxAdapterThreadsCount or the value "0" gives "None", and
                            // any other value, for example "4", gives "FixedThreadCount";
                            // MaxAdapterThreadsCount itself stays in the document.
                            e = new XElement("DataLoadThreadsMode")
                            {
                                Value = f == null || f.Value == "0" ? "None" : "FixedThreadCount"
                            };
                            d.Root.Add(e);
                            c.SetXML(d.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }
            return containers;
        }

        /// <summary>
        /// Escape the constants from direct to String.
        /// </summary>
        /// <param name="containers">Mapping expression.</param>
        /// <returns>Updated expression.</returns>
        [XmlUpdate("Record", "TranslationTable")]
        [SQLUpdateScript("5.2.0.2245", "5.2.0.2284")]
		[XMLUpdateScript("5.2.0.2245", "5.2.0.2284")]
		[SkipIfNoData]
		public List<XMLContainer> EscapeConstants(List<XMLContainer> containers)
        {
            // There is no try/catch here, so a parse error, or a BaseExpressionElement without an
            // xsi:type attribute (its Value is read from a null attribute), ends the whole step
            // for every remaining container.
            foreach (XMLContainer c in containers)
            {
                XDocument d = XDocument.Parse(c.XML);
                if (d.Root != null)
                {
                    var constants = d.Root.Descendants("BaseExpressionElement")
                        .Where(element => element.Attribute(_xsi + "type").Value == "Constant");
                    foreach (var constant in constants)
                    {
                        XElement directValue = constant.Element("DirectValue");
                        XElement directly = constant.Element("Directly");
                        // Only constants with Directly equal to "false" are changed, and doubled
                        // single quotes collapse, e.g. "it''s" becomes "it's"; constants with
                        // "true", or with either element missing, keep their text.
                        if (directValue != null && directly != null && directly.Value == "false")
                        {
                            directValue.Value = directValue.Value.Replace("''", "'");
                        }
                    }
                }
                // SetXML runs for every container even when nothing changed, so each document is
                // written back in XDocument.ToString form, which leaves out any XML declaration.
                c.SetXML(d.ToString());
            }
            return containers;
        }

		/// <summary>
		/// Convert the from old chart appearance construction to new.
		/// </summary>
		/// <param name="containers">Mapping expression.</param>
		/// <returns>Updated expression.</returns>
		[XmlUpdate("View")]
		[XMLUpdateScript("5.2.0.2284", "5.2.0.2300")]
		[SQLUpdateScript("5.2.0.2284", "5.2.0.2300")]
		public List<XMLContainer> ConvertCharts(List<XMLContainer> containers)
		{
			// Only direct children of the root's Children element are treated as components;
			// documents without Children are not rewritten.
			foreach (XMLContainer c in containers)
			{
				XDocument d = XDocument.Parse(c.XML);
				if (d.Root != null)
				{
					XElement children = d.Root.Element("Children");
					if (children != null)
					{
						foreach (XElement component in children.Elements())
						{
							// A failing component is logged and the loop moves on, but any edits
							// it made before the exception stay in the document, because the tree
							// is changed in place.
							try
							{
								ConvertChart(component);
							}
							catch (Exception e)
							{
								LogErrorForContainer(c, e);
							}
						}
						// Written back once per document after all components are processed,
						// including ones that failed part-way.
						c.SetXML(d.ToString());
					}
				}
			}
			return containers;
		}

		/// <summary>
		/// Converts chart.
		/// </summary>
		/// <param name="component">XML element of component.</param>
		private void ConvertChart(XElement component)
		{
			// A component without Appearances makes the loop throw, which ConvertCharts logs for
			// the container.
			XElement appearances = component.Element("Appearances");
			foreach (XElement appearance in appearances.Elements())
			{
				XAttribute xsiType = appearance.Attribute(_xsi + "type");
				if (xsiType == null)
				{
					continue;
				}

				// Types found in chartAppearances are converted in place, and the new ChartView is
				// then passed to every series of the component.
				if (chartAppearances.TryGetValue(xsiType.Value, out EComponentType type))
				{
					XElement chartView = ConvertChartAppearance(appearance, type);
					CopyChartViewToSeries(component, chartView, type);
			    }
				else switch (xsiType.Value)
				{
					// Process appearances hold the chart in a nested ChartAppearance element,
					// which is converted there; no series view or drill-down id is set for them,
					// and types not listed here are left unchanged.
					case "ProcessSimulationAppearance":
						ConvertChartAppearance(appearance.Element("ChartAppearance"), EComponentType.ProcessChart);
						break;
					case "ProcessAgingChartAppearance":
						ConvertChartAppearance(appearance.Element("ChartAppearance"), EComponentType.ProcessAgingChart);
						break;
					case "CombineChartAppearance":
						ConvertCombineChart(component, appearance);
						break;
				}
			}
		}

		/// <summary>
		/// Converts combine charts.
		/// </summary>
		/// <param name="component">XML element of combine component.</param>
		/// <param name="appearance">XML element of appearance node of combine chart.</param>
		private void ConvertCombineChart(XElement component, XElement appearance)
		{
			XElement firstAppearance = appearance.Element("FirstAppearance");
			XAttribute firstXsiType = firstAppearance.Attribute(_xsi + "type");
			// If the first appearance's type is not in chartAppearances, firstType keeps the
			// enum's default value, and SaveChartView then builds the view for that value.
			chartAppearances.TryGetValue(firstXsiType.Value, out EComponentType firstType);

			XElement secondAppearance = appearance.Element("SecondAppearance");

			appearance.SetAttributeValue(_xsi + "type", "ExtendedCategorizedChartAppearance");

			// The chart-level ChartView of a combine chart is built from the first appearance's
			// type.
			SaveChartView(appearance, firstType, false);
			// YAxises is emptied and the combine appearance's own YAxis becomes its first entry;
			// the second appearance's axis, if added, comes after it, and this is the axis
			// ConvertSeries points to with YAxisNumber "1".
			XElement yAxises = GetOrCreateElement(appearance, "YAxises");
			yAxises.RemoveAll();
			XElement yAxis = appearance.Element("YAxis");
			yAxis.Remove();
			yAxises.Add(yAxis);
			XElement useOneAxisElement = appearance.Element("UseOneAxis");
			// A missing UseOneAxis counts as false, so the second appearance's YAxis is moved in
			// as a second axis.
			bool useOneAxis = useOneAxisElement != null && useOneAxisElement.Value == "true";
			if (!useOneAxis)
			{
				yAxis = secondAppearance.Element("YAxis");
				yAxis.Remove();
				yAxises.Add(yAxis);
			}

			ConvertSeries(component, firstAppearance, secondAppearance, useOneAxis);
		}

		/// <summary>
		/// Copies chart view from appearance to series.
		/// </summary>
		/// <param name="component">XML element of component.</param>
		/// <param name="chartView">Chartview that added to appearance.</param>
		/// <param name="componentType">Component type.</param>
		private void CopyChartViewToSeries(XElement component, XElement chartView, EComponentType componentType)
		{
			// One drill-down id is computed per component with first set to true, so a dimension2
			// drill down marked "second" is never chosen here.
			string drillDown = GetSecondDrillDowns(component, true);
			foreach (var series in component.Element("DataDefinition").Elements("Series").Elements())
			{
				XElement appearance = series.Element("Appearance");
				MoveNode(chartView, appearance, "SeriesView", true);
				// Line and MetricGrid series keep their DrillDownId; all other types get the
				// computed id, which is "DataSeries" when no drill down matches.
				switch (componentType)
				{
					case EComponentType.Line:
					case EComponentType.MetricGrid:
						break;
					default:
						GetOrCreateElement(series, "DrillDownId").Value = drillDown;
						break;
				}
			}
		}

		/// <summary>
		/// Converts series from old to new version.
		/// </summary>
		/// <param name="component">XML element of component.</param>
		/// <param name="firstAppearance">XML element of first appearance node from combine chart.</param>
		/// <param name="secondAppearance">XML element of second appearance node from combine chart.</param>
		/// <param name="useOneAxis">Indicates if combine chart use one axis.</param>
		private void ConvertSeries(XElement component, XElement firstAppearance, XElement secondAppearance, bool useOneAxis)
		{
			XAttribute firstXsiType = firstAppearance.Attribute(_xsi + "type");
			// As in ConvertCombineChart, an unknown xsi:type leaves the enum's default value.
			chartAppearances.TryGetValue(firstXsiType.Value, out EComponentType firstType);
			XAttribute secondXsiType = secondAppearance.Attribute(_xsi + "type");
			chartAppearances.TryGetValue(secondXsiType.Value, out EComponentType secondType);

			// A line side always uses "DataSeries", while any other type takes the dimension2
			// drill down meant for its side.
			string firstDrillDown = firstType == EComponentType.Line
				? "DataSeries"
				: GetSecondDrillDowns(component, true);
			string secondDrillDown = secondType == EComponentType.Line
				? "DataSeries"
				: GetSecondDrillDowns(component, false);

			foreach (var series in component.Element("DataDefinition").Elements("Series").Elements())
			{
				XElement appearance = series.Element("Appearance");
				XElement combineChart = series.Element("CombineChart");
				// Series without CombineChart or marked "both" (any letter case) get no SeriesView
				// and keep their DrillDownId.
				if (combineChart == null || combineChart.Value.ToLower() == "both")
				{
					continue;
				}

				bool first = combineChart.Value.ToLower() == "first";
				EComponentType componentType = first ? firstType : secondType;
				// Each series gets its own SeriesView, built from the type of the side it belongs
				// to.
				XElement chartView = SaveChartView(appearance, componentType, true);
				// Only when both sides are line charts is GroupingType set to "Grouping" on each
				// series view.
				if (firstType == EComponentType.Line && secondType == EComponentType.Line)
				{
					GetOrCreateElement(chartView, "GroupingType").Value = "Grouping";
				}

				MoveBaseChartSeriesSettings(first ? firstAppearance : secondAppearance, chartView);
				// Second-side series point to axis index 1 only when ConvertCombineChart added
				// that second axis, that is, when UseOneAxis is not "true".
				if (!useOneAxis && !first)
				{
					GetOrCreateElement(chartView, "YAxisNumber").Value = "1";
				}
				GetOrCreateElement(series, "DrillDownId").Value = first
					? firstDrillDown
					: secondDrillDown;
			}
		}

		/// <summary>
		/// Gets drill down.
		/// </summary>
		/// <param name="component">XML element of component.</param>
		/// <param name="first">Indicates if get drill down for first or second appearance.</param>
		/// <returns>Drill Down</returns>
		private string GetSecondDrillDowns(XElement component, bool first)
		{
			// The first drill down in document order wins, and only ones with InUse "true" and
			// ChartDimensionId "dimension2" count. For example, a match with CombineChart "both"
			// or none is returned for either side, one with "second" only when first is false, and
			// with no match the result is "DataSeries".
			foreach (var drillDown in component.Element("DataDefinition").Elements("DrillDowns").Elements())
			{
				XElement combineChartElement = drillDown.Element("CombineChart");
				XElement inUseElement = drillDown.Element("InUse");
				XElement chartDimensionId = drillDown.Element("ChartDimensionId");
				// The id is read before the filters are checked, so any drill down in the list
				// without an xsi:type throws, even one not in use.
				string drillDownId = GetDrillDownId(drillDown);
				if (inUseElement != null && inUseElement.Value.ToLower() == "true" &&
				    chartDimensionId != null && chartDimensionId.Value.ToLower() == "dimension2")
				{
					if (combineChartElement == null || combineChartElement.Value.ToLower() == "both")
					{
						return drillDownId;
					}
					if (combineChartElement.Value.ToLower() == "first" && first)
					{
						return drillDownId;
					}
					if (combineChartElement.Value.ToLower() == "second" && !first)
					{
						return drillDownId;
					}
				}
			}
			return "DataSeries";
		}

		/// <summary>
		/// Get drill down Id.
		/// </summary>
		/// <param name="drillDown">XML element of drill down.</param>
		/// <returns>Drill down id.</returns>
		private string GetDrillDownId(XElement drillDown)
		{
			// Dimension and metric-name drill downs give their DimensionId and time drill downs
			// give their Frequency; every other type gives "DataSeries", the same value that means
			// no drill down.
			switch (drillDown.Attribute(_xsi + "type").Value)
			{
				case "DimensionDrillDown":
				case "MetricNameDrillDown":
					return drillDown.Element("DimensionId").Value;
				case "TimeDrillDown":
					return drillDown.Element("Frequency").Value;
				default:
					return "DataSeries";
			}
		}
		
		/// <summary>
		/// Converts appearance node with new format.
		/// </summary>
		/// <param name="appearance">XML element of appearance.</param>
		/// <param name="componentType">Component type.</param>
		/// <returns>ChartView node.</returns>
		private XElement ConvertChartAppearance(XElement appearance, EComponentType componentType)
		{
			// The appearance is retyped first, and the new ChartView is then appended as its last
			// child.
			appearance.SetAttributeValue(_xsi + "type", "ExtendedCategorizedChartAppearance");

			XElement chartView = SaveChartView(appearance, componentType);
			MoveBaseChartSeriesSettings(appearance, chartView);
			// The appearance's YAxis is handed to MoveNode with YAxises as the target, which
			// GetOrCreateElement adds if it is absent.
			MoveNode(appearance.Element("YAxis"), GetOrCreateElement(appearance, "YAxises"), "YAxis", false);

			return chartView;
		}

		/// <summary>
		/// Moves base settings from appearance to chart view.
		/// </summary>
		/// <param name="appearance">XML element of appearance.</param>
		/// <param name="chartViewElement">XML element of chartview.</param>
		private void MoveBaseChartSeriesSettings(XElement appearance, XElement chartViewElement)
		{
			MoveNode(appearance.Element("ShowPointMarks"), chartViewElement, "ShowPointMarks", false);
			MoveNode(appearance.Element("LabelDisplayMode"), chartViewElement, "LabelDisplayMode", false);
		}

		/// <summary>
		/// Saves chart view for specific component type.
		/// </summary>
		/// <param name="element">XML element of chart appearance</param>
		/// <param name="componentType">Component type.</param>
		/// <param name="isSeriesView">Indicates if create chart view for series.</param>
		/// <returns>Chart view node.</returns>
		private XElement SaveChartView(XElement element, EComponentType componentType, bool isSeriesView = false)
		{
			// The view object comes from ExtendedChartConverter.ComponentToView.Components; a
			// component type with no entry throws KeyNotFoundException.
			XElement chartView = CreateElement<ChartView>(
				ExtendedChartConverter.ComponentToView.Components[componentType]);
			// The serializer's root name is replaced with SeriesView or ChartView, and all root
			// attributes, including the namespace declarations the serializer writes, are removed
			// before the element is added to the host document.
			chartView.Name = isSeriesView ? "SeriesView" : "ChartView";
			chartView.RemoveAttributes();
			element.Add(chartView);
			return chartView;
		}

		/// <summary>
		/// Create element from object.
		/// </summary>
		/// <typeparam name="T">Type of object.</typeparam>
		/// <param name="obj">Object.</param>
		/// <returns>XML element.</returns>
		private static XElement CreateElement<T>(T obj)
		{
			// A new serializer is built on each call, and the object is written to a string that
			// is then parsed back into an XElement.
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			StringBuilder sb = new StringBuilder();
			using (var writer = System.Xml.XmlWriter.Create(sb))
			{
				serializer.Serialize(writer, obj);
			}

			return XElement.Parse(sb.ToString());
		}

		[XmlUpdate("View")]
		[XMLUpdateScript("5.2.0.2300", "5.2.0.2301")]
		[SQLUpdateScript("5.2.0.2300", "5.2.0.2301")]
		[SkipIfNoData]
		public List<XMLContainer> ReorderDimensionsInDrillDown(List<XMLContainer> containers)
		{
			// For each chart component with auto drill-down on, time drill downs that have an
			// empty dimension, or a dimension already used by an earlier in-use drill down, are
			// moved to the end of DrillDowns.
			foreach (XMLContainer c in containers)
			{
				try
				{
					var doc = XDocument.Parse(c.XML);
					if (doc.Root == null)
					{
						continue;
					}

					foreach (var component in doc.Root.Descendants("BaseComponent"))
					{
						var componentAppearance = component
												  .Descendants("BaseComponentAppearance")
												  .FirstOrDefault();

						if (componentAppearance == null)
						{
							continue;
						}

						var autodrillDown = componentAppearance
											.Descendants("AutoDrillDown")
											.FirstOrDefault();

						// A missing AutoDrillDown or exactly "false" skips the component; any
						// other value goes on.
						if (autodrillDown == null || autodrillDown.Value == "false")
						{
							continue;
						}

						var xsi = componentAppearance.Attribute(_xsi + "type");
						// Only appearances whose xsi:type is the name of a ChartAppearance
						// subclass count as charts.
						if (!IsChartAppearance(xsi))
						{
							continue;
						}

						var dataDefinition = component
									  .Descendants("DataDefinition")
									  .FirstOrDefault();

						var drillDowns = dataDefinition?.Element("DrillDowns");
						if (drillDowns != null)
						{
							IEnumerable<XElement> dds = dataDefinition
														.Descendants("BaseDrillDown");

							List<XElement> invalidTimeDrillDowns = new List<XElement>();
							List<string> dimenIds = new List<string>();
							// dimenIds holds only the in-use dimensions seen so far. For example,
							// an in-use dimension drill down on "dimension1" followed by a time
							// drill down on "dimension1" moves the time one to the end; a time
							// drill down is checked before its own dimension is added, so it never
							// clashes with itself.
							foreach (var dd in dds)
							{
								bool isTimeDrillDown = dd.Attribute(_xsi + "type").Value == "TimeDrillDown";

								XElement dimensionId = dd
													   .Descendants("ChartDimensionId")
													   .FirstOrDefault();
								XElement inUse = dd
												 .Descendants("InUse")
												 .FirstOrDefault();

								if (dimensionId == null || inUse == null)
								{
									continue;
								}

								string dimId = dimensionId.Value;
								string isInUse = inUse.Value;
								if (isTimeDrillDown)
								{
									if (string.IsNullOrEmpty(dimId) || dimenIds.Contains(dimId))
									{
										invalidTimeDrillDowns.Add(dd);
									}
								}

								if (isInUse == "true")
								{
									dimenIds.Add(dimId);
								}
							}

							// Matches are collected first and moved only after the walk over the
							// lazily evaluated Descendants has finished; each one is appended at
							// the end of DrillDowns in the order it was found.
							foreach (XElement invalidTimeDrillDown in invalidTimeDrillDowns)
							{
								invalidTimeDrillDown.Remove();
								drillDowns.Add(invalidTimeDrillDown);
							}
						}

						// Written back after each qualifying component, so a container with no
						// qualifying component keeps its original text.
						c.SetXML(doc.ToString());
					}
				}
				catch (Exception e)
				{
					LogErrorForContainer(c, e);
				}
			}

			return containers;
		}

		[XmlUpdate("Report")]
		[XMLUpdateScript("5.2.0.2301", "5.2.0.2632")]
		[SkipIfNoData]
		public List<XMLContainer> RemoveProjectIdFromOldReport2(List<XMLContainer> containers)
		{
			// Runs the same removal as RemoveProjectIdFromOldReport for Report documents in this
			// later version range.
			return RemoveProjectIdFromOldReport(containers);
		}

		private bool IsChartAppearance(XAttribute attribute)
		{
			if (attribute == null)
			{
				return false;
			}

			// The list of subclass names is rebuilt by reflection on every call and compared by
			// simple type name; ChartAppearance itself is not in it, because IsSubclassOf is false
			// for the type itself.
			var appearanceTypes = typeof(ChartAppearance)
								  .Assembly
								  .GetTypes()
								  .Where(type => type.IsSubclassOf(typeof(ChartAppearance)))
								  .Select(type => type.Name)
								  .ToList();

			return appearanceTypes.Contains(attribute.Value);
		}

		/// <summary>
		/// Adds ConnectionName property to all execute query steps in execution plans
		/// </summary>
		/// <param name="containers">Containers to modify</param>
		[XmlUpdate("ExecutionPlan", "DataSource")]
		[XMLUpdateScript("5.2.0.2632", "5.2.0.2862")]
		[SQLUpdateScript("5.2.0.2301", "5.2.0.2862")]
		public List<XMLContainer> AddConnectionNameToExecuteQueryStep(List<XMLContainer> containers)
		{
			try
			{
				// DataSource names come only from containers in the same batch; a duplicate
				// DataSource Id makes ToDictionary throw, which is logged and rethrown.
				Dictionary<Guid, string> connections = containers.Where(
					container => container.Container.Descriptor.Category == "DataSource").ToDictionary(
					container => container.Container.Id, container => container.Container.Name);

				foreach (var container in containers)
				{
					if (container.Container.Descriptor.Category == "ExecutionPlan")
					{
						XDocument doc = XDocument.Parse(container.XML);
						if (doc.Root == null)
						{
							continue;
						}

						// A step without an xsi:type attribute throws here, which aborts the whole
						// update.
						var queryTypeSteps = doc.Root.Descendants("ExecutionStep").Where(
							el => el.Attribute(_xsi + "type").Value == "QueryExecutionStep");

						foreach (var step in queryTypeSteps)
						{
							var connectionName = "";
							// Each query step must carry a ConnectionId in Guid form; an id with
							// no DataSource in the batch gives an empty ConnectionName.
							var connectionId = new Guid(step.Attribute("ConnectionId").Value);
							if (connections.ContainsKey(connectionId))
							{
								connectionName = connections[connectionId];
							}

							// XElement.Add throws if the step already has a ConnectionName
							// attribute, so running this step twice on the same document fails.
							step.Add(new XAttribute("ConnectionName", connectionName));
						}

						container.SetXML(doc.ToString());
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error("Error occured at add swimlane indexes", e);
				throw;
			}
			return containers;
		}

		[XmlUpdate("Record", "MetricPool", "MetricStandard", "TranslationTable", "DataSource")]
		[XMLUpdateScript("5.2.0.2862", "5.2.0.3092")]
		[SQLUpdateScript("5.2.0.2862", "5.2.0.3092")]
		[SkipIfNoData]
		public List<XMLContainer> ConvertDirectExpressionToStringExpression(List<XMLContainer> containers)
		{
			// The updater gets the whole list and changes the containers themselves; the same list
			// is returned.
			DbMappingExpressionUpdater dbMappingExpressionUpdater = new DbMappingExpressionUpdater(containers);
			dbMappingExpressionUpdater.ConvertDirectExpressionToStringExpression();
			return containers;
		}

		[XmlUpdate("DataSource")]
		[XMLUpdateScript("5.2.0.3092", "5.2.0.3095")]
		[SQLUpdateScript("5.2.0.3092", "5.2.0.3095")]
		public List<XMLContainer> ChangeDataSourceForBranedor(List<XMLContainer> containers)
		{
			try
			{
				foreach (var container in containers)
				{
					// Byte-order marks and null characters are trimmed from both ends of the text
					// before parsing.
					var doc = XDocument.Parse(container.XML.Trim('\uFEFF', '\0'));
					if (doc.Root == null)
					{
						continue;
					}

					var connectionElement = doc.Root.Descendants("Connection").FirstOrDefault();

					if (connectionElement != null)
					{
						// The copy constructor makes a deep copy of the first Connection found,
						// which is appended as the root's last child while the original stays
						// where it was.
						XElement newConnectionElement = new XElement(connectionElement);
						doc.Root.Add(newConnectionElement);
					}

					container.SetXML(doc.ToString());
				}
			}
			catch (Exception e)
			{
				// The try wraps the whole loop, so after a failure the error is logged, the
				// containers after the failing one stay unconverted, and the list is still
				// returned.
				_logger.Error("Error occured at data source change", e);
			}
			return containers;
		}

		[XmlUpdate("ExecutionPlan", "Record", "MetricPreProcessed", "MetricForecast", "OlapMetricDocument", "MetricOnDemand",
					"MetricDerived", "MetricBasic", "MetricPool", "Process", "TranslationTable")]
		[XMLUpdateScript("5.2.0.3095", "5.3.0.191")]
		[SQLUpdateScript("5.2.0.3095", "5.3.0.191")]
		[SkipIfNoData]
		public List<XMLContainer> AdddDocumentNameInExecutionPlanSteps(List<XMLContainer> containers)
		{
			// For every nodeName node with a parsable Guid in docIdAttributeName, the id moves to
			// an "Id" attribute and "Name" comes from the node's own "name" attribute, which is
			// removed, or else from documentNames; nodes with a missing or invalid id are skipped.
			// For example, <Metric id="g" name="Sales"/> becomes <Metric Name="Sales" Id="g"/>.
			Action<Dictionary<Guid, string>, XElement, string, string> setDocumentName =
				(documentNames, root, nodeName, docIdAttributeName) =>
				{
					var childNodes = root.Descendants(nodeName);
					foreach (var childNode in childNodes)
					{
						var docIdAttribute = childNode.Attribute(docIdAttributeName);
						if (docIdAttribute == null ||
							!Guid.TryParse(docIdAttribute.Value, out Guid docId)) continue;

						string docName = null;

						var childNodeNameAttribute = childNode.Attribute("name");
						if (childNodeNameAttribute != null)
						{
							docName = childNodeNameAttribute.Value;
							childNodeNameAttribute.Remove();
						}
						else
						{
							// An id not in the lookup leaves docName null, and SetAttributeValue
							// with null removes Name instead of setting it.
							documentNames.TryGetValue(docId, out docName);
						}
						childNode.SetAttributeValue("Name", docName);
						childNode.SetAttributeValue("Id", docIdAttribute.Value);
						docIdAttribute.Remove();
					}
				};

			// Names come from every container in the batch, whatever its category; a duplicate Id
			// throws here, outside the per-container try, and stops the whole step.
			var allDocumentNames = containers.ToDictionary(d => d.Container.Id, d => d.Container.Name);

			// Only ExecutionPlan documents are rewritten; the other categories only supply names.
			foreach (var c in containers.Where(c => c.Container.Descriptor.Category == "ExecutionPlan"))
			{
				try
				{
					var doc = XDocument.Parse(c.XML);
					if (doc.Root == null)
					{
						continue;
					}
					setDocumentName(allDocumentNames, doc.Root, "Event", "EventId");
					setDocumentName(allDocumentNames, doc.Root, "Metric", "id");
					setDocumentName(allDocumentNames, doc.Root, "Process", "ProcessId");
					setDocumentName(allDocumentNames, doc.Root, "TT", "TTId");
					setDocumentName(allDocumentNames, doc.Root, "FtpTask", "id");
					setDocumentName(allDocumentNames, doc.Root, "Batch", "id");

					c.SetXML(doc.ToString());
				}
				catch (Exception e)
				{
					LogErrorForContainer(c, e);
				}
			}
			return containers;
		}

		#endregion
	}
}
