/*
 * Turns an XML process-map export read from the tenant's process-import storage into process
 * candidates, and saves chosen ones as process documents. GetProcessList parses the file to list
 * candidates with their nested subprocess ids and step counts. ImportProceses loads step names
 * from the record's translation table, parses again using the user's settings, and builds and
 * saves each process. Before saving, StretchMainProcesses inlines every subprocess into the main
 * process with shifted step numbers and coordinates. The stretch methods share _subprocesSteps and
 * _subprocessList, which StretchMainProcesses resets before each run, and _stepElements must be
 * filled before ParseXml for translated names to apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Web;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.TranslationTables;
using log4net;
using Microsoft.Win32.SafeHandles;

namespace WcfDataService.Code.ProcessImport
{
    /// <summary>
    /// One instance serves one token and project definition; its dictionaries and lists are mutable
    /// state, so calls on one instance are not independent.
    /// </summary>
    public class KTAProcessProvider
    {

        private readonly ILog _logger = LogManager.GetLogger(typeof (KTAProcessProvider));
        /// <summary>
        /// Maps a step's field value to its display name from the step dimension's translation
        /// table; empty until ImportProceses fills it, so GetProcessList falls back to names from
        /// the XML.
        /// </summary>
        private Dictionary<string ,string> _stepElements;
        /// <summary>
        /// Name of the variable mapped on every step and of the Guid dimension added to each saved
        /// process.
        /// </summary>
        private readonly string ProcessIdPropertyKey = "ProcessId";
        /// <summary>
        /// Gap added to the running step-number offset each time a subprocess reference is
        /// expanded, so inlined steps get numbers apart from the caller's.
        /// </summary>
        private readonly int stepIndent = 100;


        /// <summary>
        /// Element and parameter names looked up in the export XML.
        /// </summary>
        private const string ProcessMapElem = "processmap";
        private const string ProcDataElem = "procdata";
        private const string MapIdParam = "mapid";
        private const string MapNameParam = "mapname";
        private const string NodeListElement = "nodelist";
        private const string NodeDataElement = "nodedata";
        private const string TasknameParam = "taskname";
        private const string ProcessidParam = "processid";
        private const string ActivitiDataElement = "activitydata";
        /// <summary>
        /// Task types whose create-new-job link is not turned into a subprocess reference.
        /// </summary>
        private  static readonly string[] IgnoringTaskType = {"5"};
        private const string CreateNewJobInfoElement = "createnewjobinfo";
        private const string SubProcessIdParam = "cnjprocessid";
        private const string TaskTypeElement = "tasktype";
        private const string DecisionDataElem = "decisiondata";
        private const string DecisionNameParam = "decisionname";
        private readonly ComponentToken _token;
        private readonly ProjectDefinition _definition;
        /// <summary>
        /// Per process id, the shifted numbers of its non-finish steps, recorded the first time
        /// StretchProcess meets that process.
        /// </summary>
        private Dictionary<Guid, List<int>> _subprocesSteps;
        /// <summary>
        /// Subprocesses inlined during one StretchMainProcesses run, attached to the resulting main
        /// process.
        /// </summary>
        private List<SubProcess> _subprocessList;
        public KTAProcessProvider(ComponentToken token, ProjectDefinition definition)
        {
            _token = token;
            _definition = definition;
            _stepElements = new Dictionary<string, string>();
        }

        /// <summary>
        /// Logs and builds the exception handed to CheckNull when a required element of the export
        /// XML is missing.
        /// </summary>
        private InvalidProcessExportFileExeption OnNull()
        {
            _logger.Error("Cannot get required parameter from KTA export XML");
            return new InvalidProcessExportFileExeption();
        }
        /// <summary>
        /// Resolves the tenant folder, reads the file from the ProcessImport container and parses
        /// its bytes as UTF-8 XML.
        /// </summary>
        private XDocument ReadXml(string filepath)
        {
            var folderProvider = GlobalServiceProvider.GetService<ITenantFolderProvider>();
            var storage = new FileStorageManager(FilePathSettings.Create(_definition,folderProvider.GetFolderForTenant(_definition.TenantId)),EStorageContainerType.ProcessImport);
            return XDocument.Parse(Encoding.UTF8.GetString(storage.Read(filepath)));
          
        }
     
        /// <summary>
        /// Builds one candidate per processmap element; conf supplies the user's earlier candidate
        /// settings, record and dimension ids copied onto each step. Subprocess links come from
        /// embeddedname or from createnewjobinfo.
        /// </summary>
        private List<ProcessCandidate> ParseXml(XDocument xDocument,KTAProcessImportConf conf)
        {
            // Candidates from an earlier listing; a match by process id is copied so its settings
            // carry over into the new candidate.
            List<ProcessCandidateBase> candidatesComplete = conf.ProcessCandidates;
            List<ProcessCandidate> candidates = new List<ProcessCandidate>();
            List<Guid> asSubprocess = new List<Guid>();
            if(xDocument.Root != null)
            foreach (XElement procMap in xDocument.Root.Descendants(ProcessMapElem))
            {
                 var procDataElem = procMap.Element(ProcDataElem);
                var processguid = procDataElem.CheckNull(OnNull).Element(MapIdParam).CheckNull(OnNull).Value;
                // A blank map id becomes Guid.Empty; a non-blank one that is not a Guid makes the
                // constructor throw.
                var processGuid = string.IsNullOrWhiteSpace(processguid)?  Guid.Empty :new Guid(processguid);


                var notComleted = candidatesComplete.FirstOrDefault(c => c.ProcessId == processGuid);

                var process = notComleted == null? new ProcessCandidate(): new ProcessCandidate(notComleted);
                process.ProcessId = processGuid;
                process.ProcessName = procDataElem.CheckNull(OnNull).Element(MapNameParam).CheckNull(OnNull).Value;
                var nodeList = procMap.Element(NodeListElement);
                if (nodeList != null)
                {
                    ProcessStepCandidate finishStepSingleton = null;
                    foreach (XElement node in nodeList.Elements())
                    {
                        var step = new ProcessStepCandidate();
                        var nodeData = node.Element(NodeDataElement).CheckNull(OnNull);
                        var originNodes = nodeData.Element("originnodes");
                        var destinationNodes = nodeData.Element("destinationnodes");
                        var embeddedName = nodeData.Element("embeddedname");
                        // An embedded name holds the id of the process this step runs as a
                        // subprocess.
                        if (!string.IsNullOrWhiteSpace(embeddedName?.Value))
                        {
                            step.SubProcessId = new Guid(embeddedName.Value);
                        }

                        // A node with no origin nodes starts the process; one with no destination
                        // nodes finishes it. A node without either list is both.
                        step.IsStartStep = originNodes == null || !originNodes.Elements().Any();
                        step.IsFinishStep = destinationNodes == null || !destinationNodes.Elements().Any();

                        // Keeps the first finish step met; later finish steps are merged into it
                        // below.
                        if (finishStepSingleton == null && step.IsFinishStep)
                        {
                            finishStepSingleton = step;
                        }

                        // The start step reads the process id variable and every other step writes
                        // it.
                        step.VariableMapping.Add(new VariableMapping(conf.JobDimensionId, ProcessIdPropertyKey, step.IsStartStep? ELinkDirection.Input: ELinkDirection.Output));
                        var nodeId = nodeData.Element("nodeid").CheckNull(OnNull).Value;

                        // Throws on a non-numeric node id; step numbers are the keys
                        // FillTransitions and StretchProcess use to match transitions to steps.
                        step.Number = Convert.ToInt32(nodeId);
                        step.Record = conf.ProcessRecord;
                        step.TimeField = conf.TimeDimensionId;
                        step.FieldId = conf.StepDimensionId;
                        // For example map id G and node id 7 give G7, while any finish step gets
                        // G-1, so every finish step of a process shares one value.
                        step.FieldValue = processguid + (step.IsFinishStep? "-1" : nodeId);
                        // Design-time settings are an HTML-encoded XML fragment inside the node,
                        // so they are decoded and parsed as a second document.
                        var designTimeTag = XDocument.Parse(HttpUtility.HtmlDecode(nodeData.Element("designtimesettings").CheckNull(OnNull).Value)).Root.CheckNull(OnNull);
                        var xposition = designTimeTag.Element("xposition").CheckNull(OnNull).Value;
                        var yposition = designTimeTag.Element("yposition").CheckNull(OnNull).Value;
                        var width = designTimeTag.Element("width").CheckNull(OnNull).Value;
                        var height = designTimeTag.Element("height").CheckNull(OnNull).Value;
                        // Width and height turn the top-left position into a box: x 10, y 20,
                        // width 100, height 40 give X1 10, Y1 20, X2 110, Y2 60.
                        step.Coordinates = new ComponentCoordinates
                        {
                            X1 = Convert.ToDouble(xposition, CultureInfo.InvariantCulture),
                            Y1 = Convert.ToDouble(yposition, CultureInfo.InvariantCulture),
                            X2 = Convert.ToDouble(xposition, CultureInfo.InvariantCulture) + Convert.ToDouble(width, CultureInfo.InvariantCulture),
                            Y2 = Convert.ToDouble(yposition, CultureInfo.InvariantCulture) + Convert.ToDouble(height, CultureInfo.InvariantCulture)
                        };
                        if (originNodes != null)
                        {
                            // Adds one transition per predecessor into this step; a second or
                            // later finish step is replaced as sink by the first finish step, so
                            // all endings meet in one node.
                            originNodes.Elements().ForEach(originnode =>
                            {
                                process.TransitionsCandidates.Add(new ProcessStepTransition
                                {
                                    SinkNumber = finishStepSingleton != null && step.IsFinishStep ? finishStepSingleton.Number : step.Number,
                                    SourceNumber = Convert.ToInt32(originnode.Element("nodeid").CheckNull(OnNull).Value)
                                });
                            });
                        }

                        var activityData = node.Element(ActivitiDataElement);
                        var decisionData = node.Element(DecisionDataElem);

                        // A translated name for the field value wins; otherwise the task name,
                        // then the decision name, then the design-time name is used.
                        step.FieldDisplayValue = _stepElements.ContainsKey(step.FieldValue) == false
                            ? (activityData?.Element(TasknameParam)?.Value ?? decisionData?.Element(DecisionNameParam)?.Value ?? designTimeTag?.Element("name")?.Value)
                            : _stepElements[step.FieldValue];
                        if (activityData != null)
                        {
                            var createNewElement = activityData.Element(CreateNewJobInfoElement);
                            var taskType = activityData.Element(TaskTypeElement);
                            var subProcessGuid = createNewElement?.Element(SubProcessIdParam)?.Value;
                            // A create-new-job task names another process to run, so it becomes a
                            // subprocess link unless its task type is in IgnoringTaskType; it
                            // overrides an embedded name.
                            if (!string.IsNullOrWhiteSpace(subProcessGuid) && IgnoringTaskType.All(t => t != taskType?.Value ))
                            {
                                step.SubProcessId = new Guid(subProcessGuid);
                            }
                        }

                        // Drops every finish step except the first one, whose transitions were
                        // already redirected above.
                        if (step.IsFinishStep != true || finishStepSingleton == null || finishStepSingleton.Number == step.Number)
                        {
                            process.StepCandidates.Add(step);
                        }

                        // Collects each distinct process used as a subprocess anywhere in the
                        // file.
                        if (!Equals(Guid.Empty, step.SubProcessId) &&
                            asSubprocess.Contains(step.SubProcessId) == false)
                        {
                            asSubprocess.Add(step.SubProcessId);
                        }
                    }
                }

                candidates.Add(process);
            }

            // Only when conf carries no candidates, as on a first listing, processes used by other
            // processes default to being imported as subprocesses; otherwise the user's choice
            // copied from conf stands.
            if (candidatesComplete.Count == 0)
            {
                candidates.ForEach(c => c.ImportAsSubprocess = asSubprocess.Contains(c.ProcessId));
            }
            return candidates;
        }

        /// <summary>
        /// Lists the file's processes for the user to choose from; parsed with an empty
        /// configuration, so no earlier choices or translated names apply.
        /// </summary>
        public KTAProcessImportConf GetProcessList(string filepath)
        {
            KTAProcessImportConf conf = new KTAProcessImportConf();
            XDocument xDocument = ReadXml(filepath);
            // ParseXml gets its own empty configuration; conf is only filled with the result.
            var candidates = ParseXml(xDocument, new KTAProcessImportConf());
            candidates.ForEach(c =>
            {
                // Direct subprocess ids of this candidate's steps, the first level of the search.
                List<Guid> subprocesIds =
                    c.StepCandidates.Where(sc => sc.SubProcessId != Guid.Empty)
                        .Select(sc => sc.SubProcessId).ToList();
                // Walks subprocess links level by level: each round adds ids not yet recorded,
                // then takes the subprocess ids of those processes' steps. With A using B and B
                // using C, A gets B, then C, then stops. Cycles end because only unseen ids keep
                // the loop going.
                while (subprocesIds.Any(sp => !c.SubprocessesIds.Contains(sp)))
                {
                    var subProcIds = subprocesIds.Where(sp => !c.SubprocessesIds.Contains(sp)).ToArray();
                    c.SubprocessesIds.AddRange(subProcIds);
                    subprocesIds =
                        candidates.Where(cand => subProcIds.Any(spi => cand.ProcessId == spi)).SelectMany(
                            cand => cand.StepCandidates).Where(sc => sc.SubProcessId != Guid.Empty)
                            .Select(sc => sc.SubProcessId).ToList();

                }
            });
            candidates.ForEach(c =>
            {
                c.StepCount = c.StepCandidates.Count;
            });

            // Each candidate is deep-cloned as the base type before being stored in the returned
            // configuration.
            conf.ProcessCandidates = candidates.Select(CloneUtils.DeepClone<ProcessCandidateBase>).ToList();
            return conf;

        }

        /// <summary>
        /// Fixed set of six dimensions added to every process created by CreateProcess.
        /// </summary>
        private DimensionItemCollection GetPredefinedDimensions()
        {
            var items = new DimensionItemCollection();
            items.Add(new DimensionItem()
            {
                Id = "LastModificationTime",
                DBName = "LastModificationTime",
                Type = IxbeDor.Insight.Common.ETypeKind.DateTime,
                DisplayName = "LastModificationTime"
            });
            items.Add(new DimensionItem()
            {
                Id = "CreationTime",
                DBName = "CreationTime",
                Type = IxbeDor.Insight.Common.ETypeKind.DateTime,
                DisplayName = "CreationTime"
            });
            items.Add(new DimensionItem()
            {
                Id = "Violator",
                DBName = "Violator",
                Type = IxbeDor.Insight.Common.ETypeKind.String,
                DisplayName = "Violator"
            });
            items.Add(new DimensionItem()
            {
                Id = "IsFinished",
                DBName = "IsFinished",
                Type = IxbeDor.Insight.Common.ETypeKind.String,
                DisplayName = "IsFinished"
            });
            items.Add(new DimensionItem()
            {
                Id = "CurrentStep",
                DBName = "CurrentStep",
                Type = IxbeDor.Insight.Common.ETypeKind.Int,
                DisplayName = "CurrentStep"
            });
            items.Add(new DimensionItem()
            {
                Id = ProcessIdPropertyKey,
                DBName = ProcessIdPropertyKey,
                Type = IxbeDor.Insight.Common.ETypeKind.Guid,
                DisplayName = ProcessIdPropertyKey
            });

            return items;
        }



        /// <summary>
        /// Returns a deep copy of pr with step numbers offset by nodeNumberIndent and every
        /// subprocess marked for import as subprocess inlined, recursing into nested ones. The
        /// offset is passed by reference so nested calls keep raising it and numbers do not
        /// collide; subprocess candidates in the list are updated with their stretched first and
        /// finish numbers.
        /// </summary>
        private ProcessCandidate StretchProcess(ProcessCandidate pr,
            List<ProcessCandidate> candidates, ref int nodeNumberIndent)
        {
            // Works on a copy so the shifts below do not change the candidate in the list.
            var process = CloneUtils.DeepClone(pr);
            // Vertical offset for the next inlined subprocess; each one is placed below the
            // previous.
            var yIndentTotal = 300.0;
            var yDiffIndent = 50.0;


            foreach (var step in process.StepCandidates)
            {
                // Shifts steps and both ends of each transition by the same amount so the links
                // stay valid.
                step.Number += nodeNumberIndent;
            }

            foreach (var tr in process.TransitionsCandidates)
            {
                tr.SinkNumber += nodeNumberIndent;
                tr.SourceNumber += nodeNumberIndent;
            }

            // Only the first visit records the step numbers, so the SubProcess built later lists
            // the numbers from that visit.
            if (_subprocesSteps.ContainsKey(process.ProcessId) == false)
            {
                _subprocesSteps.Add(process.ProcessId,
                    process.StepCandidates.Where(s => !s.IsFinishStep).Select(s => s.Number).ToList());
            }

            var finishSteps = new List<ProcessStepCandidate>();
            foreach (var step in process.StepCandidates)
            {
                // Steps without a subprocess link are left as they are.
                if (Equals(Guid.Empty, step.SubProcessId) == false)
                {
                    ProcessCandidate subprocessLink =
                        candidates.First(prc => prc.ProcessId == step.SubProcessId);
                    // Only subprocesses flagged for import as subprocess are inlined; other links
                    // keep the step as an ordinary node.
                    if (subprocessLink.ImportAsSubprocess == true)
                    {

                        // A new block of 100 numbers for this subprocess; a nested call raises the
                        // offset further before returning.
                        nodeNumberIndent = nodeNumberIndent + stepIndent;
                        // Zero in both stretched numbers means this subprocess was not yet inlined
                        // in this run; later references reuse the first inlining and only rewire
                        // transitions.
                        if (subprocessLink.StrechedFirstStep == 0 && subprocessLink.StrechedFinishStep == 0)
                        {
                            var subprocessIndent = nodeNumberIndent;
                            var strechedProcess =
                                StretchProcess(subprocessLink, candidates, ref nodeNumberIndent);
                            // Records where callers must enter and leave the inlined copy, and the
                            // offset used, for the else branch below that rebuilds shifted numbers
                            // from the unshifted candidate.
                            var subprocessfirstStep = strechedProcess.StepCandidates.First(s => s.IsStartStep);
                            subprocessLink.StrechedFirstStep = subprocessfirstStep.Number;
                            subprocessLink.StrechedFinishStep = strechedProcess.StepCandidates.Where(s => s.IsFinishStep).Select(s => s.Number).First();
                            subprocessLink.StepNumberIndent = subprocessIndent;
                            var maxX = 0.0;
                            var maxY = 0.0;
                            // maxY is read before the shift, so it measures the subprocess's own
                            // height. Clearing IsStartStep leaves the main process with only its
                            // own start step.
                            strechedProcess.StepCandidates.ForEach(s =>
                            {
                                maxX = Math.Max(maxX, s.Coordinates.X2);
                                maxY = Math.Max(maxY, s.Coordinates.Y2);
                                s.Coordinates.Y1 += yIndentTotal;
                                s.Coordinates.Y2 += yIndentTotal;
                                s.IsStartStep = false;
                            });
                            // For example a subprocess whose lowest box ends at y 200, placed at
                            // offset 300, moves the next subprocess to offset 550.
                            yIndentTotal += maxY + yDiffIndent;
                            // Despite the name, this collects the subprocess's non-finish steps;
                            // they are added after the loop because the step list is being
                            // enumerated here.
                            finishSteps.AddRange(
                                strechedProcess.StepCandidates.Where(s => s.IsFinishStep == false).ToList());
                            // The subprocess's own transitions are merged into this process so the
                            // inlined steps stay connected.
                            process.TransitionsCandidates.AddRange(strechedProcess.TransitionsCandidates);



                            // Steps lists the subprocess's numbers from its first visit, recorded
                            // in _subprocesSteps.
                            SubProcess subProcess = new SubProcess
                            {
                                Id = strechedProcess.ProcessId,
                                Name = strechedProcess.ProcessName,
                                Steps = _subprocesSteps[strechedProcess.ProcessId]
                            };

                            _subprocessList.Add(subProcess);




                        }

                        // Copies of the calling step's outgoing transitions, kept to learn the
                        // successor steps before the originals are redirected.
                        var finishStepsTransition =
                            process.TransitionsCandidates.Where(tr => tr.SourceNumber == step.Number).Select(
                                    tr => CloneUtils.DeepClone(tr))
                                .ToList();
                        if (finishStepsTransition.Any())
                        {

                            // The calling step now leads into the subprocess's first step.
                            // Example: main step 3 to 4 with a subprocess of steps 1 to 3 at
                            // offset 100 becomes 3 to 101.
                            process.TransitionsCandidates.Where(tr => tr.SourceNumber == step.Number).ForEach(tr => tr.SinkNumber = subprocessLink.StrechedFirstStep);
                            // Transitions into the subprocess's finish step exist when it was just
                            // inlined; they are replaced by links to the caller's successors, so
                            // 102 to 103 becomes 102 to 4 in the example.
                            if (process.TransitionsCandidates.Any(tr => tr.SinkNumber == subprocessLink.StrechedFinishStep))
                            {
                                var toFinish = process.TransitionsCandidates.Where(tr => tr.SinkNumber == subprocessLink.StrechedFinishStep).ToList();
                                toFinish.ForEach(tr => process.TransitionsCandidates.Remove(tr));
                                // One new transition per pair of former finish predecessor and
                                // original successor.
                                finishStepsTransition.ForEach(s => toFinish.ForEach(tr => process.TransitionsCandidates.Add(new ProcessStepTransition()
                                {
                                    SourceNumber = tr.SourceNumber,
                                    SinkNumber = s.SinkNumber
                                })));

                            }
                            else
                            {

                                // When the subprocess was inlined earlier, its finish transitions
                                // are no longer present; they are rebuilt from the unshifted
                                // candidate by adding the stored offset, linking its last steps to
                                // this caller's successors.
                                finishStepsTransition.ForEach(s =>
                                subprocessLink.TransitionsCandidates.Where(
                                str => str.SinkNumber + subprocessLink.StepNumberIndent == subprocessLink.StrechedFinishStep)
                                .ForEach(spToFinishsinks =>
                                {
                                    process.TransitionsCandidates.Add(new ProcessStepTransition()
                                    {

                                        SourceNumber = spToFinishsinks.SourceNumber + subprocessLink.StepNumberIndent,
                                        SinkNumber = s.SinkNumber
                                    });
                                }));
                            }
                        }


                    }
                }
            }

            // Inlined non-finish steps join the process; the subprocess finish steps are left out
            // since their transitions were rerouted.
            process.StepCandidates.AddRange(finishSteps);
            return process;
        }


        /// <summary>
        /// Stretches the first candidate marked as main and gives the result the list of
        /// subprocesses inlined into it.
        /// </summary>
        private ProcessCandidate StretchMainProcesses(
            List<ProcessCandidate> candidates)
        {
            if (!candidates.Any(p => p.IsMainProcess))
            {
                throw new Exception("Main process is not set ");
            }

            int nodeNumberIndent = 0;
            // Shared stretch state is reset so each import starts with empty lists and offset
            // zero.
            _subprocessList = new List<SubProcess>();
            _subprocesSteps = new Dictionary<Guid, List<int>>();
            var process = StretchProcess(candidates.First(p => p.IsMainProcess), candidates, ref nodeNumberIndent);
            process.SubProcesses = _subprocessList;
            return process;
        }


        /// <summary>
        /// Imports with the user's configuration: loads translated step names, parses the file,
        /// creates standalone processes and the stretched main process, then checks and saves each
        /// one.
        /// </summary>
        public IxbeDor.Insight.DataDefs.ImportExport.ProjectImportResult ImportProceses(KTAProcessImportConf conf, string filepath)
        {
            List<IxbeDor.Insight.DataDefs.Process.Process> result = new List<IxbeDor.Insight.DataDefs.Process.Process>();
          
            var record = (RecordDocument)WebServiceProvider.Instance.DocumentProvider.LoadDocument(_token, conf.ProcessRecord.Id, conf.ProcessRecord.Name, "Record");
            if (record == null)
            {
                throw new Exception("Record not found");
            }
            // When the step dimension has a translation table, its items become the name lookup
            // ParseXml uses; ToDictionary throws on duplicate item ids.
            var item  = record.Items[conf.StepDimensionId] as DimensionItem;
            if (item != null && item.TranslationTable!= null)
            {
                var identifier = new Identifier(item.TranslationTable.Id, item.TranslationTable.Name);

                _stepElements = WebServiceProvider.Instance.DocumentProvider.LoadDimension(_token, identifier)
                    .ToDictionary(s=> s.ItemId,s => s.Name); 
            }
            var xDoc = ReadXml(filepath);

            // Parsed after _stepElements is loaded so translated names are picked up.
            List<ProcessCandidate> candidates = ParseXml(xDoc, conf );
            candidates.ForEach(c =>
            {
                // A subprocess step still without a name takes the name of the process it calls,
                // or stays null when that process is not in the file.
                c.StepCandidates.Where(step => string.IsNullOrEmpty(step.FieldDisplayValue) && step.SubProcessId != Guid.Empty)
                  .ForEach(s =>
                  {
                      var subProc = candidates.FirstOrDefault(cand => cand.ProcessId == s.SubProcessId);
                      s.FieldDisplayValue = subProc?.ProcessName;
                  });


            });


            // Standalone processes are built from their unstretched candidates.
            result.AddRange(candidates.Where(c => c.ImportAsStandalone).Select(c => CreateProcess(c)));

            // Throws when no candidate is marked as main process.
            result.Add(CreateProcess(StretchMainProcesses(candidates)));
            var respository = WebServiceProvider.Instance.DocumentProvider.GetRepository(_token);
            result.ForEach(pr =>
                {
                    // Each process is checked against the repository first; the updates found are
                    // saved together with it.
                    var checkresult =
                        WebServiceProvider.Instance.DocumentProvider.CheckDocumentBeforeSave(_token, pr,
                            new StorageContext(respository));
                    WebServiceProvider.Instance.DocumentProvider.UpdateTablesAndSave(_token, checkresult.Updates, pr);
                }
            );

            return new ProjectImportResult(){IsCompleted = true};



        }

        /// <summary>
        /// Builds a process document from a candidate; a process already stored under the same name
        /// keeps its id, otherwise a new id is made.
        /// </summary>
        private Process CreateProcess(ProcessCandidate candidate)
        {
            var oldProcess =
                WebServiceProvider.Instance.DocumentProvider.LoadAllDescriptors(_token, "Process")
                    .FirstOrDefault(pr => pr.Name == candidate.ProcessName);

            // Sets connector sides on the candidate's transitions before they are copied into the
            // process.
            FillTransitions(candidate);

            var steps = candidate.StepCandidates.Select(step => step.Step).ToList();

            return new Process(oldProcess?.Id ?? Guid.NewGuid(), candidate.ProcessName)
            {
                Steps = steps.ToList(),
                Transitions = candidate.TransitionsCandidates,
                SubProcesses = candidate.SubProcesses,
                DBName = candidate.ProcessName,
                StepDBName = candidate.ProcessName + "_Steps",
                Items = GetPredefinedDimensions()
            };

        }

      
        /// <summary>
        /// Picks for each transition the side of the source box and the side of the sink box whose
        /// midpoints are closest. Throws when two steps share a number or when a transition points
        /// to a number with no step.
        /// </summary>
        private void FillTransitions(ProcessCandidate process)
        {
            Dictionary<int, ProcessStepCandidate> numberStep =
                process.StepCandidates.ToDictionary(step => step.Number, step => step);
            foreach (var transition in process.TransitionsCandidates)
            {
                var sourceStep = numberStep[transition.SourceNumber];
                var sinkStep = numberStep[transition.SinkNumber];
                var sourceStepPoints = GetStepPoints(sourceStep.Step);
                var sinkStepPoints = GetStepPoints(sinkStep.Step);

                // Squared distances are compared, which gives the same choice as real distances
                // without square roots.
                double minDiff = double.MaxValue;
                foreach (var sourcePoint in sourceStepPoints)
                {
                    foreach (var sinkPoint in sinkStepPoints)
                    {
                        // Example: a source at 0,0 to 100,40 above a sink at 0,100 to 100,140
                        // gives bottom 50,40 and top 50,100, distance squared 3600, the smallest
                        // pair.
                        var diff = Math.Pow(sourcePoint.Value.First - sinkPoint.Value.First, 2) +
                                   Math.Pow(sourcePoint.Value.Second - sinkPoint.Value.Second, 2);
                        if (diff < minDiff)
                        {
                            minDiff = diff;
                            transition.SourceOrientation = sourcePoint.Key;
                            transition.SinkOrientation = sinkPoint.Key;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Midpoints of the four sides of a step's box, keyed by the side they belong to.
        /// </summary>
        private Dictionary<TransitionOrientation, Pair<double, double>> GetStepPoints(ProcessStep step)
        {
            return new Dictionary<TransitionOrientation, Pair<double, double>>
            {
                {
                    TransitionOrientation.Top,
                    new Pair<double, double>((step.Coordinates.X1 + step.Coordinates.X2) / 2, step.Coordinates.Y1)
                },
                {
                    TransitionOrientation.Bottom,
                    new Pair<double, double>((step.Coordinates.X1 + step.Coordinates.X2) / 2, step.Coordinates.Y2)
                },
                {
                    TransitionOrientation.Left,
                    new Pair<double, double>(step.Coordinates.X1, (step.Coordinates.Y1 + step.Coordinates.Y2) / 2)
                },
                {
                    TransitionOrientation.Right,
                    new Pair<double, double>(step.Coordinates.X2, (step.Coordinates.Y1 + step.Coordinates.Y2) / 2)
                }
            };
        }
    }
}
