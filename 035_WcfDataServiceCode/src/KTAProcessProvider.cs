/*
 * Turns an exported XML process map into the steps and transitions of an existing Process. The
 * public ImportProcess loads a record document and the translation table behind its "StepId" item,
 * builds an id-to-name lookup, and passes the raw bytes to the private overload. That overload
 * clears the process, creates one step for each node that has a "nodedata" child, and creates one
 * transition for each of a node's origin nodes. FillTransitions then runs once every step exists,
 * choosing for each transition the pair of box-edge midpoints from GetStepPoints that lie closest
 * together. ParseXml reads both the outer document and the HTML-encoded design settings inside
 * each node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.TranslationTables;

namespace WcfDataService.Code
{
    public class KTAProcessProvider
    {
        public static Process ImportProcess(ComponentToken token, Process process,byte[] data)
        {
            // The cast throws InvalidCastException if the loaded document is not a RecordDocument.
            RecordDocument recordDocument = (RecordDocument)ServiceProvider.Instance.DocumentProvider.LoadDocument(token, Guid.Empty, "KTAProcessStep", new string[] { "Record" });
            var translationTableDimension = recordDocument.Items["StepId"];
            List<TranslationTableElement> patients = ServiceProvider.Instance.DocumentProvider.LoadDimension(token, new Identifier(translationTableDimension.TranslationTable.Id, translationTableDimension.TranslationTable.Name));
            Dictionary<string,string> translationTableElements = new Dictionary<string,string>();
            // If two elements share an ItemId, the later one overwrites the earlier, so the last
            // duplicate wins.
            foreach (var patient in patients)
            {
                translationTableElements[patient.ItemId] = patient.Name;
            }

            // The process passed in is changed in place, and that same instance is returned.
            ImportProcess(data, process, recordDocument, translationTableElements);
            return process;
        }

        private static void ImportProcess(byte[] ktaProcess, Process process, RecordDocument record, Dictionary<string, string> translationTableElements)
        {
            // Clearing first means an import replaces any existing steps and transitions instead
            // of merging with them.
            process.Steps.Clear(); 
            process.Transitions.Clear();

            var ktaProcessString = Encoding.UTF8.GetString(ktaProcess);
            XDocument ktaFile = ParseXml(ktaProcessString);
            // If the root, "processmap" or "nodelist" is missing, the process is left empty and
            // FillTransitions does nothing.
            if (ktaFile.Root != null)
            {
                var container = ktaFile.Root.Element("processmap");
                if (container != null)
                {
                    var nodeList = container.Element("nodelist");
                    if (nodeList != null)
                    {
                        foreach (XElement nodeElement in nodeList.Elements())
                        {
                            var nodeData = nodeElement.Element("nodedata");
                            if (nodeData != null)
                            {
                                var originNodes = nodeData.Element("originnodes");
                                var destinationNodes = nodeData.Element("destinationnodes");
                                ProcessStep step = new ProcessStep();
                                // A node whose origin list is missing or empty is a start step,
                                // and one with no destinations is a finish step, so a lone node is
                                // both.
                                step.IsStartStep = originNodes == null || !originNodes.Elements().Any();
                                step.IsFinishStep = destinationNodes == null || !destinationNodes.Elements().Any();
                                // JOB_ID is mapped inbound only on start steps and outbound on
                                // every other step.
                                step.VariableMapping.Add(new VariableMapping("JOB_ID", "ProcessID", step.IsStartStep ? ELinkDirection.IN : ELinkDirection.OUT));
                                string stepId = nodeData.Element("nodeid").Value;
                                // A non-numeric nodeid throws FormatException; node ids must also
                                // be unique because FillTransitions keys steps by Number.
                                step.Number = Convert.ToInt32(stepId);
                                step.Record = new DocumentReference<RecordDocument>(record);
                                step.FieldId = "StepId";
                                // The process id and node id are joined with no separator, e.g.
                                // "P" and "7" give "P7". That string is the translation-table key,
                                // and when it has no entry the display value falls back to the key
                                // itself.
                                step.FieldValue = nodeData.Element("processid").Value + stepId;
                                step.FieldDisplayValue = translationTableElements.GetValueOrDefault(step.FieldValue, step.FieldValue);
                                var designTimeSettings = nodeData.Element("designtimesettings").Value;
                                // The design settings are stored as HTML-encoded XML text, so they
                                // are decoded and parsed again; the parsed root must contain
                                // xposition, yposition, width and height.
                                var designNodeElement = ParseXml(HttpUtility.HtmlDecode(designTimeSettings)).Root;
                                double x = Convert.ToDouble(designNodeElement.Element("xposition").Value);
                                double y = Convert.ToDouble(designNodeElement.Element("yposition").Value);
                                // Width and height become a far corner, e.g. x=10, y=20,
                                // width=100, height=50 give (10, 20, 110, 70).
                                step.Coordinates = new ComponentCoordinates(x, y,
                                    x + Convert.ToDouble(designNodeElement.Element("width").Value),
                                    y + Convert.ToDouble(designNodeElement.Element("height").Value));

                                process.Steps.Add(step);
                                if (originNodes != null)
                                {
                                    foreach (XElement originNode in originNodes.Elements())
                                    {

                                        // Transitions are built only from the sink's origin list,
                                        // with this step as the sink; destination lists are used
                                        // only to set IsFinishStep.
                                        process.Transitions.Add(new ProcessStepTransition()
                                        {
                                            SinkNumber = step.Number,
                                            SourceNumber = Convert.ToInt32(originNode.Element("nodeid").Value)

                                        });
                                    }
                                }
                            }

                        }
                    }
                }
            }
            // This must run after all nodes are read because an origin may refer to a node that
            // appears later; an origin id with no matching step throws KeyNotFoundException.
            FillTransitions(process);
        }

        private static XDocument ParseXml(string text)
        {
            // DTDs are ignored and no resolver is set, so external entities are not fetched;
            // whitespace-only nodes are dropped.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            using (var reader = XmlReader.Create(new StringReader(text), settings))
            {
                return XDocument.Load(reader);
            }
        }

        private static void FillTransitions(Process process)
        {
            // ToDictionary throws ArgumentException if two steps share a Number.
            var steps = process.Steps.ToDictionary(step => step.Number);
            foreach (var processStepTransition in process.Transitions)
            {
                var firstStep = steps[processStepTransition.SourceNumber];
                var secondStep = steps[processStepTransition.SinkNumber];
                var firstStepPoints = GetStepPoints(firstStep);
                var secondStepPoints = GetStepPoints(secondStep);
                // Squared distances are compared, which gives the same order as real distances
                // without a square root.
                double distance = Double.MaxValue;
                foreach (var firstPoint in firstStepPoints)
                {
                    foreach (var secondPoint in secondStepPoints)
                    {
                        var pointsDistance = Math.Pow(firstPoint.Value.First - secondPoint.Value.First, 2) + Math.Pow(firstPoint.Value.Second - secondPoint.Value.Second, 2);
                        // The comparison is strict, so on a tie the first pair found keeps its
                        // orientations. Example: source box (0,0,100,50) and sink box
                        // (200,0,300,50) give Right (100,25) to Left (200,25), a squared distance
                        // of 10000, the smallest pair.
                        if (pointsDistance < distance)
                        {
                            distance = pointsDistance;
                            processStepTransition.SourceOrientation = firstPoint.Key;
                            processStepTransition.SinkOrientation = secondPoint.Key;
                        }
                    }
                }
            }
        }
           
        private static Dictionary<TransitionOrientation, Pair<double, double>> GetStepPoints(ProcessStep step)
        {
            // Each side's point is the middle of that edge; Top uses Y1 and Bottom uses Y2.
            return new Dictionary<TransitionOrientation, Pair<double, double>>
            {
                { TransitionOrientation.Top, new Pair<double, double>((step.Coordinates.X1 + step.Coordinates.X2)/2, step.Coordinates.Y1) },
                { TransitionOrientation.Bottom, new Pair<double, double>((step.Coordinates.X1 + step.Coordinates.X2)/2, step.Coordinates.Y2) },
                { TransitionOrientation.Left, new Pair<double, double>(step.Coordinates.X1, (step.Coordinates.Y1 + step.Coordinates.Y2)/2) },
                { TransitionOrientation.Right, new Pair<double, double>(step.Coordinates.X2, (step.Coordinates.Y1 + step.Coordinates.Y2)/2) }
            };
        }
    }
}
