/*
 * Turns an XML process definition, passed in as UTF-8 bytes, into the steps and transitions of an
 * existing Process. The public ImportProcess first loads the "KTAProcessStep" record and the
 * translation table behind its "StepId" field, so that every step can share that record and get a
 * display name. The private ImportProcess then rebuilds the steps from each node, reading the
 * node's geometry from HTML-encoded XML embedded in it. It adds one transition for each origin
 * node. FillTransitions runs last and attaches each transition to the nearest pair of side
 * midpoints of its two steps.
 */
namespace WcfDataService.Code
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Xml.Linq;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.Components.Appearances;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.Process;
    using IxbeDor.Insight.DataDefs.TranslationTables;
    using IxbeDor.Insight.DataDefs.DocumentModels;

    public class KTAProcessProvider
    {
        /// <summary>
        ///  Imports the process from the KTA process definition data.
        /// </summary>
        /// <returns>
        ///  The imported process.
        /// </returns>
        public static Process ImportProcess(ComponentToken token, Process process, byte[] data)
        {
            // Every imported step references this same record. The cast assumes the loaded
            // document is a RecordDocument.
            var rec = (RecordDocument)ServiceProvider.Instance.DocumentProvider.LoadDocument(
                        token, Guid.Empty, "KTAProcessStep", new[] { "Record" });
            var field = rec.Items["StepId"];
            var tte = ServiceProvider.Instance.DocumentProvider.LoadDimension(token, new Identifier(field.TranslationTable.Id, field.TranslationTable.Name), null, null);
            
            // Maps the item id of each translation table element to its name. Because the indexer
            // overwrites, a duplicate ItemId keeps the last name instead of throwing.
            var translationTableElements = new Dictionary<string, string>();
            foreach (TranslationTableElement step in tte)
            {
                translationTableElements[step.ItemId] = step.Name;
            }

            // The Process passed in is changed in place, and that same instance is returned.
            ImportProcess(data, process, rec, translationTableElements);
            return process;
        }

        private static void ImportProcess(byte[] ktaProcess, Process process, RecordDocument record, Dictionary<string, string> translationTableElements)
        {
            // Clearing first makes an import replace what the process held rather than merge into
            // it.
            process.Steps.Clear();
            process.Transitions.Clear();

            var processContents = Encoding.UTF8.GetString(ktaProcess);
            var processProvider = XDocument.Parse(processContents);
            // A missing root, processmap or nodelist leaves the process empty without an error.
            if (processProvider.Root != null)
            {
                var processMap = processProvider.Root.Element("processmap");
                if (processMap != null)
                {
                    var nodeList = processMap.Element("nodelist");
                    if (nodeList != null)
                    {
                        foreach (var node in nodeList.Elements())
                        {
                            var nodeData = node.Element("nodedata");
                            if (nodeData != null)
                            {
                                var sourceNodes = nodeData.Element("originnodes");
                                var destNodes = nodeData.Element("destinationnodes");

                                // A step is a start step when it has no originnodes element or
                                // that element is empty, and a finish step when the same holds for
                                // destinationnodes. A node with neither element is both.
                                var step = new ProcessStep
                                {
                                    IsStartStep = sourceNodes == null || !sourceNodes.Elements().Any(),
                                    IsFinishStep = destNodes == null || !destNodes.Elements().Any()
                                };
                                // The "JOB_ID" to "ProcessID" mapping is linked in both directions
                                // on start steps and forward only on every other step.
                                step.VariableMapping.Add(new VariableMapping(
                                    "JOB_ID",
                                    "ProcessID",
                                    step.IsStartStep
                                        ? ELinkDirection.Both
                                        : ELinkDirection.Forward));

                                // The nodeid element is required. If it is missing, .Value throws
                                // a NullReferenceException, and non-numeric text makes
                                // Convert.ToInt32 throw a FormatException.
                                var stepNumber = nodeData.Element("nodeid").Value;
                                step.Number = Convert.ToInt32(stepNumber);
                                step.Record = new DocumentReference<RecordDocument>(record);

                                step.FieldId = "StepId";
                                // Joins the processid text with the node number as plain text, so
                                // processid "P" and nodeid "3" give "P3". This value is the key
                                // looked up in the translation table.
                                step.FieldValue = nodeData.Element("processid").Value + stepNumber;
                                // When the table has no entry for the key, the raw FieldValue is
                                // shown instead.
                                step.FieldDisplayValue = translationTableElements.GetValueOrDefault(step.FieldValue, step.FieldValue);
                                
                                var coordinates = nodeData.Element("designtimesettings").Value;
                                // The settings text is XML that has been HTML-encoded, so it is
                                // decoded before parsing. Its root holds xposition, yposition,
                                // width and height.
                                var coordinatesElement = XDocument.Parse(HttpUtility.HtmlDecode(coordinates)).Root;
                                var x = Convert.ToDouble(coordinatesElement.Element("xposition").Value);
                                var y = Convert.ToDouble(coordinatesElement.Element("yposition").Value);
                                // Stores corner points rather than a size. For x=100, y=50, width
                                // 80 and height 40 the result is (100, 50, 180, 90).
                                step.Coordinates = new ComponentCoordinates(
                                    x,
                                    y,
                                    x + Convert.ToDouble(coordinatesElement.Element("width").Value),
                                    y + Convert.ToDouble(coordinatesElement.Element("height").Value));

                                process.Steps.Add(step);

                                // Transitions are built only from origin nodes, and this step is
                                // always the sink. Destination nodes are not used here, so each
                                // edge is added once, from its target's side.
                                if (sourceNodes != null)
                                {
                                    foreach (var plink in sourceNodes.Elements())
                                    {
                                        process.Transitions.Add(
                                            new ProcessStepTransition
                                            {
                                                SinkNumber = step.Number,
                                                SourceNumber = Convert.ToInt32(plink.Element("nodeid").Value),
                                            });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs after every node has been read, because transitions can name steps that appear
            // later in the list.
            FillTransitions(process);
        }

        private static void FillTransitions(Process process)
        {
            // ToDictionary throws on a duplicate step number. The lookups below throw a
            // KeyNotFoundException when an origin node names a step that is not in the list.
            var steps = process.Steps.ToDictionary(step => step.Number);
            foreach (var transition in process.Transitions)
            {
                var sourceStep = steps[transition.SourceNumber];
                var sinkStep = steps[transition.SinkNumber];
                var sourcePoints = GetStepPoints(sourceStep);
                var sinkPoints = GetStepPoints(sinkStep);
                // Compares squared distances, which give the same ordering without a square root.
                // Because the test is strict, a tie keeps the earlier pair. For example, a source
                // at (0,0,100,50) and a sink at (200,0,300,50) pick Right and Left, at a squared
                // distance of 10000.
                double minDist = double.MaxValue;
                foreach (var sourcePoint in sourcePoints)
                {
                    foreach (var sinkPoint in sinkPoints)
                    {
                        var dist = Math.Pow(sourcePoint.Value.First - sinkPoint.Value.First, 2) +
                                   Math.Pow(sourcePoint.Value.Second - sinkPoint.Value.Second, 2);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            transition.SourceOrientation = sourcePoint.Key;
                            transition.SinkOrientation = sinkPoint.Key;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the midpoint of each of the four sides. Bottom is placed on the Y1 edge, Top on
        /// the Y2 edge, Left on X1 and Right on X2.
        /// </summary>
        private static Dictionary<TransitionOrientation, Pair<double, double>> GetStepPoints(ProcessStep step)
        {
            return new Dictionary<TransitionOrientation, Pair<double, double>>
                       {
                           {
                               TransitionOrientation.Bottom,
                               new Pair<double, double>((step.Coordinates.X1 + step.Coordinates.X2) / 2, step.Coordinates.Y1)
                           },
                           {
                               TransitionOrientation.Top,
                               new Pair<double, double>((step.Coordinates.X1 + step.Coordinates.X2) / 2, step.Coordinates.Y2)
                           },
                           {
                               TransitionOrientation.Left,
                               new Pair<double, double>(step.Coordinates.X1, (step.Coordinates.Y1 + step.Coordinates.Y2) / 2)
                           },
                           {
                               TransitionOrientation.Right,
                               new Pair<double, double>(step.Coordinates.X2, (step.Coordinates.Y1 + step.Coordinates.Y2) / 2)
                           },
                       };
        }
    }
}
