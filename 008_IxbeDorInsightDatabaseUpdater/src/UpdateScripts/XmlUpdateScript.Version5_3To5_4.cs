/*
 * Migrates stored XML documents through a chain of schema steps, where each step's XML version
 * range ends where the next one starts. Each public method receives the containers for the
 * categories named in its XmlUpdate attribute. It parses each document's XML, reshapes elements or
 * attributes, writes the result back through SetXML and returns the same list. Three steps share
 * one private helper: it first indexes Process documents by the field ids they send out, then adds
 * matching references into dimension items that a per-category selector finds in the other
 * documents. Several steps chain XElementWrap navigation calls and test IsEmpty.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation;
using IxbeDor.Insight.DBCore;
using Microsoft.SqlServer.Types;
using IO = System.IO;
using System;
using System.Data.SqlTypes;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Resources;
using static IxbeDor.Insight.Common.Constants;
using PlatformConstants = IxbeDor.Insight.Common.Constants;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts {
	public partial class XmlUpdateScript {

		/// <summary>
		/// Puts IsDirectQuery="true" on the root of each Record document that has a
		/// DBMappingSourceBase descendant whose xsi:type is DBMappingSourceOfRecordDocument. An
		/// existing attribute is overwritten rather than added a second time.
		/// </summary>
		[XmlUpdate(CategoryDocument.Record)]
		[XMLUpdateScript("5.3.0.1970", "5.3.0.2018")]
		[SQLUpdateScript("5.3.0.1970", "5.3.0.2018")]
		[SkipIfNoData]
		public static List<XMLContainer> SetInsertSelectOptions(List<XMLContainer> containers) {
			foreach (XMLContainer xmlContainer in containers) {
				XDocument document = XDocument.Parse(xmlContainer.XML);
				// The attribute is null-checked before Value is read, so mapping sources without
				// an xsi:type are skipped instead of throwing.
				XElement outElement = document.Root.Descendants(XName.Get("DBMappingSourceBase"))
                    .FirstOrDefault(a => a.Attribute(_xsi + "type") != null && a.Attribute(_xsi + "type").Value == "DBMappingSourceOfRecordDocument");

                XAttribute attrIsDirectQuery = document.Root.Attribute(XName.Get("IsDirectQuery"));
				if (outElement != null) {
					if (attrIsDirectQuery == null) {
						// A bool true is written as the text "true", the same value the else
						// branch assigns.
						document.Root.Add(new XAttribute(XName.Get("IsDirectQuery"), true));
					} else {
						attrIsDirectQuery.Value = "true";
					}
				}
				// Every container is written back here, even when it was not modified, so all
				// record XML is re-serialised by XDocument.ToString.
				xmlContainer.SetXML(document.ToString());
			}
			return containers;
		}

		[XmlUpdate(CategoryDocument.ExecutionPlan, CategoryDocument.MetricAlert, CategoryDocument.ProcessAlert,
			CategoryDocument.RecordAlert, "GriverGroup", CategoryDocument.View,
			CategoryDocument.DataCachingAccelerator, CategoryDocument.Metric, CategoryDocument.MetricDerived,
			CategoryDocument.MetricPool, CategoryDocument.OlapMetricDocument, CategoryDocument.MetricOlap,
			CategoryDocument.MetricOnDemand, CategoryDocument.MetricPreProcessed, CategoryDocument.MetricProcess,
			CategoryDocument.MetricStandard, CategoryDocument.Constant, CategoryDocument.Process,
			CategoryDocument.DataSource, CategoryDocument.FileProviderBatch,
			CategoryDocument.FileProviderDownloaderCompany, CategoryDocument.FileProviderTemplate,
			CategoryDocument.FileProviderDownloaderServer, CategoryDocument.FileProviderDownloaderTask,
			CategoryDocument.Record, CategoryDocument.FileProviderItem, CategoryDocument.TranslationTable,
			CategoryDocument.FilterPeerGroup, CategoryDocument.MetricGroup, CategoryDocument.Parameter,
			CategoryDocument.Regression, CategoryDocument.Report, CategoryDocument.TitleColors)]
		[XMLUpdateScript("5.3.0.2018", "5.3.0.2182")]
		[SQLUpdateScript("5.3.0.2018", "5.3.0.2182")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateDocumentReferences(List<XMLContainer> containers) {
			// All of the work happens in DocumentReferencesUpdater, which is given the _work and
			// _getInsightObjectNamesByCategories fields together with the containers.
			return DocumentReferencesUpdater.UpdateDocumentReferences(containers, _work,
				_getInsightObjectNamesByCategories);
		}

		[XmlUpdate(CategoryDocument.SolutionConfigDocument, CategoryDocument.ExecutionPlan)]
		[XMLUpdateScript("5.3.0.2182", "5.3.0.2290")]
		[SQLUpdateScript("5.3.0.2182", "5.3.0.2290")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateExecutionPlanToDate(List<XMLContainer> containers) {
			// Runs in two phases that must stay in this order. First, SaveLastEventTimeAsFrom is
			// taken out of the solution config's SchedulerConfiguration. Then the execution plans
			// are rewritten and receive that value.
			string saveLastEvent=null;
			XMLContainer solutionConfigContainer=null;
			try {
				// If no solution config is in the list, Find returns null and the next line
				// throws. The catch logs the error, saveLastEvent stays null, and the plans are
				// still updated without it.
				solutionConfigContainer = containers.Find(c => c.Container.Descriptor.Category == CategoryDocument.SolutionConfigDocument);
				XDocument document = XDocument.Parse(solutionConfigContainer.XML);
				if (document.Root != null) {
					XElement schedulerEl = document.Root.Element("SchedulerConfiguration");
					XElement saveLasteventEl = schedulerEl?.Element("SaveLastEventTimeAsFrom");

					if (saveLasteventEl != null) {
						saveLastEvent = saveLasteventEl.Value;
						// The element is removed and the config is saved only when the element
						// exists, so afterwards the value lives only in the plans.
						saveLasteventEl.Remove();
						solutionConfigContainer.SetXML(document.ToString());
					}
				}
			} catch (Exception e) {
				LogErrorForContainer(solutionConfigContainer,e);
			}
			
			
			var planContainers = containers.Where(c => c.Container.Descriptor.Category == CategoryDocument.ExecutionPlan);
			foreach (var container in planContainers) {
				try {
					XDocument document = XDocument.Parse(container.XML);
					if (document.Root != null) {
						XElement schedulingEl = document.Root.Element("Scheduling");
						if (schedulingEl != null) {
							// A null or empty value is not copied, and the plans then get no
							// SaveLastEventTimeAsFrom attribute.
							if (!string.IsNullOrEmpty(saveLastEvent)) {
								// XElement.Add throws if Scheduling already has an attribute with
								// this name. The catch below then logs the error and leaves that
								// plan unsaved.
								schedulingEl.Add(new XAttribute("SaveLastEventTimeAsFrom", saveLastEvent));
							}
							
								XAttribute roundAttribute = schedulingEl.Attribute("IsRoundToDate");
								// A plan with no IsRoundToDate attribute is handled the same way
								// as one whose value is "true".
								if (roundAttribute == null || roundAttribute.Value == "true") {
									schedulingEl.Add(new XAttribute("ToDateOption",EToDateOption.CurrentTime.ToString()));
								} else {
									schedulingEl.Add(new XAttribute("ToDateOption",EToDateOption.CurrentTime.ToString()));
								}

								// The old attribute is removed only after it has been read, so the
								// plan keeps ToDateOption alone.
								if (roundAttribute != null) {
									roundAttribute.Remove();
								}
							
							// A plan is saved only when it has a Scheduling element. Plans without
							// one are left as they are.
							container.SetXML(document.ToString());
						}
					}
					
				}catch (Exception e) {
					// The try block wraps each plan on its own, so one unparsable plan does not
					// stop the rest from being migrated.
					LogErrorForContainer(container,e);
				}
			}

			/**
			 * Load execution plan containers
			 *
			 * Load SolutionConfigDocument
			 *
			 *	For each Execution Plan document:
			 *		get value for property IsRoundToDate
			 *		replace IsRoundDate property with ToDateOption  
			 *
			 *		move SaveLastEventTimeAsFrom property from Solution config document into execution plans when out value is not null or empty.
			 *
			 *		save document
			 *
			 * return containers
			 */
			return containers;
		}
		[XmlUpdate(CategoryDocument.MetricProcess,CategoryDocument.Process)]
		[XMLUpdateScript("5.3.0.2290", "5.4.0.300")]
		[SQLUpdateScript("5.4.0.226", "5.4.0.300")]
		[SkipIfNoData]
		public List<XMLContainer> CreateProcessPropertyReference(List<XMLContainer> containers) {
			// The selector gives a MetricProcess document's root Dimensions element. It returns
			// null for every other category, and the helper skips those documents. Process
			// documents are listed in the attribute so the helper can build its index from them.
			return CreateProcessPropertyReference(containers, (root, category) => {
					if (category == CategoryDocument.MetricProcess) {
                        return root.Element("Dimensions");
                    }
                    return null;
				});
		}

		/// <summary>
		/// Pass one maps each field id to the Process documents that send that field out. Pass two
		/// adds one ProcessPropertyReference per such process to the matching DimensionItem in
		/// every other document. Example: process P has a VariableMapping with ProcessPropertyId
		/// "Amount" and Direction "Both", and an Items/DimensionItem with Id="Amount". A metric
		/// DimensionItem Id="Amount" then gains &lt;ProcessPropertyReference Id="{P's id in N
		/// format}"
		/// Name="P"&gt;&lt;FieldId&gt;Amount&lt;/FieldId&gt;&lt;/ProcessPropertyReference&gt;. The
		/// index must be complete before any other document is touched, so both passes read the
		/// same list.
		/// </summary>
		private List<XMLContainer> CreateProcessPropertyReference(List<XMLContainer> containers, Func<XElement,string,XElement> getDimensionsByDocumentCategory) {
			Dictionary<string, List<DocumentDescriptor>> processesByFieldId=new Dictionary<string, List<DocumentDescriptor>>();
			foreach (var container in containers.Where(c=>c.Container.Descriptor.Category==CategoryDocument.Process)) {
				XDocument document = XDocument.Parse(container.XML);
				XElement root = document.Root;
				if (root != null) {
					// Field ids are collected per process. An id named in a step mapping but
					// missing from that process's Items is never indexed.
					HashSet<string> includedFieldIds=new HashSet<string>();
					XElement stepsElement=root.Element("Steps");
					if (stepsElement != null) {
						foreach (var stepEl in stepsElement.Elements("ProcessStep")) {
							XElement variableMappingEl = stepEl.Element("VariableMapping");
							if (variableMappingEl != null) {
								foreach (var variableMappingItemEl in variableMappingEl.Elements("VariableMapping")) {
									XElement directionEl = variableMappingItemEl.Element("Direction");
									if (directionEl != null) {
										// Only mappings that send values out of the process count.
										// Any other Direction value is ignored.
										if (directionEl.Value == "FromProcessToRecord" || directionEl.Value=="Both") {
											XElement processPropertyIdEl = variableMappingItemEl.Element("ProcessPropertyId");
											if (processPropertyIdEl != null) {
                                                includedFieldIds.Add(processPropertyIdEl.Value);
                                            }
										}
									}
								}
							}
                        }
					}

					XElement itemsElement=root.Element("Items");
					if (itemsElement != null) {
						foreach (var itemEl in itemsElement.Elements("DimensionItem")) {
							XAttribute nameAttribute=itemEl.Attribute("Id");
							if (nameAttribute != null && !string.IsNullOrEmpty(nameAttribute.Value) && includedFieldIds.Contains(nameAttribute.Value)) {
								List<DocumentDescriptor> processes;
								// The first process with a given field id creates the list, and
								// later processes with the same id append to it.
								if (!processesByFieldId.TryGetValue(nameAttribute.Value,out processes)) {
									processes=new List<DocumentDescriptor>();
									processesByFieldId.Add(nameAttribute.Value,processes);
								}
								processes.Add(container.Container.Descriptor);
							}
						}
					}
				}
			}
			
			// Every document that is not a Process goes through the selector. When the selector
			// returns null, the document is left unchanged.
			foreach (var container in containers.Where(c=>c.Container.Descriptor.Category!=CategoryDocument.Process)) {
				XDocument document = XDocument.Parse(container.XML);
				XElement root = document.Root;
				bool isChanged = false;
				if (root != null) {
					XElement dimensionsEl = getDimensionsByDocumentCategory(root, container.Container.Descriptor.Category);
					if (dimensionsEl != null) {
						foreach (var dimEl in dimensionsEl.Elements("DimensionItem")) {
                            XAttribute nameAttribute=dimEl.Attribute("Id");
							List<DocumentDescriptor> processes;
							if (nameAttribute != null && !string.IsNullOrEmpty(nameAttribute.Value) && processesByFieldId.TryGetValue(nameAttribute.Value,out processes)) {
								XElement propRefrencesEl = dimEl.Element("ProcessProperties");
								// A newly created ProcessProperties element has no references to
								// exclude, so at least one reference is always added to it.
								if (propRefrencesEl == null) {
									propRefrencesEl=new XElement("ProcessProperties");
									dimEl.Add(propRefrencesEl);
								}

								// The ids of processes already referenced here are collected so
								// they are not added again. A missing Id or one that fails
								// Guid.TryParse is ignored.
								HashSet<Guid> excludeProcess=new HashSet<Guid>();

								foreach (var propRefrenceEl in propRefrencesEl.Elements("ProcessPropertyReference")) {
									XAttribute refIdAttribute=propRefrenceEl.Attribute("Id");
									Guid processId;
									if (refIdAttribute != null && Guid.TryParse(refIdAttribute.Value, out processId)) {
										excludeProcess.Add(processId);
									}
								}
								foreach (var pr in processes.Where(p=>!excludeProcess.Contains(p.Id))) {
									XElement prEl=new XElement("ProcessPropertyReference");
									prEl.Add(new XElement("FieldId",nameAttribute.Value));
									// The "N" format writes 32 hex digits with no hyphens, which
									// Guid.TryParse above accepts on later runs.
									prEl.Add(new XAttribute("Id",pr.Id.ToString("N")));
									prEl.Add(new XAttribute("Name",pr.Name));
									propRefrencesEl.Add(prEl);

									isChanged = true;
								}
								
							}
						}
					}
				}
				// A document is written back only when at least one reference was added.
				if (isChanged) {
					container.SetXML(document.ToString());
				}
			}
			return containers;
		}

		[XmlUpdate(CategoryDocument.Record,CategoryDocument.MetricStandard)]
		[XMLUpdateScript("5.4.0.300", "5.4.0.357")]
		[SQLUpdateScript("5.4.0.300", "5.4.0.357")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateRebuildIndexes(List<XMLContainer> containers) {
			foreach (var container in containers) {
				XDocument document = XDocument.Parse(container.XML);
				XElement root = document.Root;
				if (root != null) {
					// An existing RebuildIndexes value is kept, and documents that already have
					// the attribute are not rewritten.
					if (root.Attribute("RebuildIndexes") == null) {
						root.Add(new XAttribute("RebuildIndexes", "true"));
						container.SetXML(document.ToString());
					}
				}
			}
			return containers;
		}

		[XmlUpdate(CategoryDocument.MetricProcess, CategoryDocument.ProcessAlert, CategoryDocument.View,
			CategoryDocument.ProcessFilterDefinition)]
		[XMLUpdateScript("5.4.0.357", "5.4.0.398")]
		[SQLUpdateScript("5.4.0.368", "5.4.0.398")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateProcessFilterOptions(List<XMLContainer> containers) {
			// Rewrites one filter-options element. The scalar MissingStep becomes a MissingSteps
			// list of int. StepExists and StepExistsMoreThan merge into a single StepExists that
			// holds a PairOfInt32Int32.
			Action<XElementWrap> updateProcessFilterOptions = filterOptions => {
				// An empty wrap means the document has no such filter options, and nothing is
				// changed.
				if (!filterOptions.IsEmpty) {
					XElementWrap missingStepEl=filterOptions.First("MissingStep");
					int? missingStepValue = missingStepEl.GetNullableInt();
					missingStepEl.Remove();
                    XElement missingStepsEl=new XElement("MissingSteps");
                    filterOptions.AddChild(missingStepsEl);
                    // MissingSteps is added even without a value, and is then left empty. Example:
                    // <MissingStep>3</MissingStep> becomes
                    // <MissingSteps><int>3</int></MissingSteps>.
                    if (missingStepValue.HasValue) {
                        missingStepsEl.Add(new XElement("int",missingStepValue.Value));
                    }
                    XElementWrap stepExistsEl = filterOptions.First("StepExists");
                    int? stepExistsValue = stepExistsEl.GetNullableInt();
					stepExistsEl.Remove();
                    XElementWrap stepExistsMoreThanEl = filterOptions.First("StepExistsMoreThan");
                    int? stepExistsMoreThanValue = stepExistsMoreThanEl.GetNullableInt();
					stepExistsMoreThanEl.Remove();
					
					// The old StepExists was read and removed before this element with the same
					// name is added, so exactly one StepExists remains.
					XElement stepExistsOutEl=new XElement("StepExists");
                    filterOptions.AddChild(stepExistsOutEl);
                    // The pair is written only when both old values exist. Example: StepExists 2
                    // and StepExistsMoreThan 5 give
                    // <StepExists><PairOfInt32Int32><First>2</First><Second>5</Second></PairOfInt32Int32></StepExists>.
                    if (stepExistsValue.HasValue && stepExistsMoreThanValue.HasValue) {
						stepExistsOutEl.Add(new XElement("PairOfInt32Int32",
							new XElement("First", stepExistsValue.Value),
							new XElement("Second", stepExistsMoreThanValue.Value)));
                    }
                }
            };
			Action<XElementWrap> updateMetricFilterOptions=root => updateProcessFilterOptions(root.First("FilterOptions"));
			Action<XElementWrap> updateProcessAlertOptions=root => updateProcessFilterOptions(root.First("FilterOptions"));
			Action<XElementWrap> updateProcessDefinitionOptions=root => updateProcessFilterOptions(root.First("ProcessFilterOptions"));
			// A View keeps filter options in two places: on ProcessComponent children, and on
			// ProcessFilter elements nested in any BaseComponent child. Both places are migrated.
			Action<XElementWrap> updateViewFilterOptions = root => {
				root.First("Children").Where("BaseComponent",_xsi + "type", "ProcessComponent")
					.First("FilterOptions").ForEach(fo => updateProcessFilterOptions(fo));
				root.First("Children").Where("BaseComponent").All("ProcessFilter")
					.First("FilterOptions").ForEach(fo => updateProcessFilterOptions(fo));
			};

			// The dictionary indexer throws for a category that is not a key. The four keys match
			// the categories in the XmlUpdate attribute.
			var updaterByCategory=new Dictionary<string,Action<XElementWrap>> {
				{CategoryDocument.MetricProcess,updateMetricFilterOptions},
				{CategoryDocument.ProcessAlert,updateProcessAlertOptions},
				{CategoryDocument.ProcessFilterDefinition,updateProcessDefinitionOptions},
				{CategoryDocument.View,updateViewFilterOptions},
			};

			// Each container is sent to the updater for its category, found through GetContainer
			// on the wrap.
			XElementWrap.Update(containers, c => updaterByCategory[c.GetContainer().Container.Descriptor.Category](c));

			return containers;
		}

		[XmlUpdate(CategoryDocument.Process,CategoryDocument.Record,CategoryDocument.MetricStandard,CategoryDocument.MetricPool)]
		[XMLUpdateScript("5.4.0.398", "5.4.0.485")]
		[SQLUpdateScript("5.4.0.398", "5.4.0.485")]
		[SkipIfNoData]
		public List<XMLContainer> CreateProcessPropertyReferenceForStandartMetricAndRecord(List<XMLContainer> containers) {
			return CreateProcessPropertyReference(containers, (root, category) => {
                // Process documents never reach this selector, because pass two skips them.
                switch (category) {
                    case CategoryDocument.MetricStandard: {
                            return root.Element("Dimensions");
					}
					case CategoryDocument.MetricPool: {
							XElement templateEl = root.Element("Template");
							if (templateEl != null) {
								return templateEl.Element("Dimensions");
							}
							// A MetricPool without a Template breaks out of the switch and returns
							// null, so that document is skipped.
							break;
                    }
                    case CategoryDocument.Record: {
                            // A Record's fields sit under Items, the same element that holds
                            // DimensionItem entries in Process documents.
                            return root.Element("Items");
                    }
				}
                return null;
            });
		}
		
		[XmlUpdate(CategoryDocument.Process,CategoryDocument.MetricDerived)]
		[XMLUpdateScript("5.4.0.485", "5.4.0.519")]
		[SQLUpdateScript("5.4.0.485", "5.4.0.519")]
		[SkipIfNoData]
		public List<XMLContainer> CreateProcessPropertyReferenceForDerivedMetric(List<XMLContainer> containers) {
			// Same as the MetricProcess step, but the references go into the Dimensions of derived
			// metrics.
			return CreateProcessPropertyReference(containers, (root, category) => {
				if (category == CategoryDocument.MetricDerived) {
					return root.Element("Dimensions");
				}

				return null;
			});
		}

		[XmlUpdate(CategoryDocument.MetricProcess, CategoryDocument.Record, CategoryDocument.MetricStandard, CategoryDocument.MetricPool, CategoryDocument.MetricDerived)]
		[XMLUpdateScript("5.4.0.519", "5.4.0.520")]
		[SQLUpdateScript("5.4.0.519", "5.4.0.520")]
		[SkipIfNoData]
		public List<XMLContainer> RemoveDublicateProcessPropertyReference(List<XMLContainer> containers) {
			
			// MetricPool reads Template/Dimensions and Record reads Items. Every other category,
			// and a MetricPool without a Template, falls through to the root's Dimensions.
			Func<XElement, string, XElement> getDimernionsElement = (root, category) => {
				if (category == CategoryDocument.MetricPool) {
					XElement templateEl = root.Element("Template");
					if (templateEl != null) {
						return templateEl.Element("Dimensions");
					}
				} else if (category == CategoryDocument.Record) {
					return root.Element("Items");
				}

				return root.Element("Dimensions");
			};
			// Within each DimensionItem, only the first ProcessPropertyReference for each process
			// id is kept. Example: references with Ids A, B, A lose the third one. References
			// whose Id is missing or not a Guid are always kept.
			foreach (var container in containers) {
				XDocument document = XDocument.Parse(container.XML);
				XElement root = document.Root;
				bool isChanged = false;
				if (root != null) {
					XElement dimensionsEl = getDimernionsElement(root, container.Container.Descriptor.Category);
					if (dimensionsEl != null) {
						foreach (var dimEl in dimensionsEl.Elements("DimensionItem")) {
                            XElement propReferencesEl=dimEl.Element("ProcessProperties");

							// An empty ProcessProperties element created here does not set
							// isChanged. It is saved only if a duplicate was removed from the same
							// document.
							if (propReferencesEl == null) {
								propReferencesEl=new XElement("ProcessProperties");
								dimEl.Add(propReferencesEl);
                            }

							HashSet<Guid> addedProcess=new HashSet<Guid>();
							List<XElement> toRemove=new List<XElement>();
							foreach (var propRefrenceEl in propReferencesEl.Elements("ProcessPropertyReference")) {
								XAttribute refIdAttribute=propRefrenceEl.Attribute("Id");
								Guid processId;
								if (refIdAttribute != null && Guid.TryParse(refIdAttribute.Value, out processId)) {
									if (addedProcess.Contains(processId)) {
										toRemove.Add(propRefrenceEl);
									} else {
                                        addedProcess.Add(processId);
                                    }
                                }
							}
							// Removals are collected first and applied after the loop, so the lazy
							// Elements sequence is not changed while it is being walked.
							if (toRemove.Any()) {
								isChanged = true;
								toRemove.ForEach(re=>re.Remove());
							}
						}
					}
				}
				if (isChanged) {
					container.SetXML(document.ToString());
				}
			}
			return containers;
		}

		[XmlUpdate(CategoryDocument.Record,CategoryDocument.MetricPool,CategoryDocument.MetricStandard,CategoryDocument.TranslationTable,CategoryDocument.DataSource,CategoryDocument.MetricDerived)]
		[XMLUpdateScript("5.4.0.520", "5.4.0.611")]
		[SQLUpdateScript("5.4.0.520", "5.4.0.611")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateDirectExpressions(List<XMLContainer> containers) {
			// The same list is returned, so any changes the updater makes must be made on the
			// containers themselves.
			DirectExpressionUpdater.ProcessDocuments(containers);
			return containers;
		}

		[XmlUpdate(CategoryDocument.View)]
		[XMLUpdateScript("5.4.0.611", "5.4.0.878")]
		[SQLUpdateScript("5.4.0.625", "5.4.0.878")]
		[SkipIfNoData]
		public List<XMLContainer> RemoveComponentUsesProcessSimulationAppearance(List<XMLContainer> containers) {
			Action<XElementWrap> updateDocument=doc => {
				// Removes from a View's Children each BaseComponent whose Appearances contain a
				// BaseComponentAppearance with xsi:type ProcessSimulationAppearance. ToArray
				// collects all matches before the first removal.
				doc.First("Children").All("BaseComponent").Where(c => c.First("Appearances").Where("BaseComponentAppearance",_xsi + "type",
					"ProcessSimulationAppearance").Any()).ToArray()
					.ForEach(baseComponent => baseComponent.Remove());
			};
			return XElementWrap.Update(containers, updateDocument);
		}
		
		private void UpdateEExecuteAction_UpdateMenuItem(XElementWrap menuItem) {
			// The recursion stops at an empty wrap, such as a missing WSCallMenuItem or child
			// list.
			if (menuItem.IsEmpty) {
				return;
			}
			// The ExecuteAction child is filtered with HasValue("SaveUserSettings") and passed to
			// Update("SaveParameters"). The same call is then repeated down the Children,
			// ChildrenActions and WSCallMenuItem branches.
			menuItem.First("ExecuteAction").HasValue("SaveUserSettings").Update("SaveParameters");
			menuItem.First("Children").Where("MenuItem").ForEach(mi => UpdateEExecuteAction_UpdateMenuItem(mi));
			menuItem.First("ChildrenActions").Where("MenuItem").ForEach(mi => UpdateEExecuteAction_UpdateMenuItem(mi));
			UpdateEExecuteAction_UpdateMenuItem(menuItem.First("WSCallMenuItem"));
		}
		
	}
}
