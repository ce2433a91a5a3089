/*
 * Moves stored XML documents (views, execution plans, parameters, expression-bearing documents and
 * metric pools) forward through a chain of version steps from 5.4 to 5.5. The attributes on each
 * public method name the document categories it applies to and a from/to version pair, and each
 * XML step's end version is the next step's start. Most methods build a per-document edit and hand
 * it to a shared driver. An edit is either an Action over XElementWrap passed to
 * XElementWrap.Update, or a Func over a single expression XElement that returns whether it changed
 * the node, passed to BaseExpressionUpdater.ProcessDocuments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
	public partial class XmlUpdateScript
	{
		/// <summary>
		/// Passes each menu item to UpdateEExecuteAction_UpdateMenuItem: the root ClosingActionItem
		/// and the ActionItem of top-level button, image, label and menu components. It also
		/// rewrites the SaveUserSettings action of search panels to SaveParameters.
		/// </summary>
		[XmlUpdate(UpdateTypes.View)]
		[XMLUpdateScript("5.4.0.878", "5.4.0.932")]
		[SQLUpdateScript("5.4.0.878", "5.4.0.932")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateEExecuteAction_SaveUserSettingsToSaveParameters(List<XMLContainer> containers)
		{
			Action<XElementWrap> updateMenuItem = UpdateEExecuteAction_UpdateMenuItem;

			// Only children whose xsi:type is one of these names have their ActionItem handed to
			// updateMenuItem; every other component type is skipped.
			var simpleActionComponents = new HashSet<string>(new[]
				{
					"ButtonComponent",
					"ImageComponent",
					"LabelComponent",
					"MenuComponent"
				});
			Action<XElementWrap> updateComponentAction = doc =>
			{
				updateMenuItem(doc.First("ClosingActionItem"));

				// Looks only at direct BaseComponent entries of the first Children element, so
				// components nested deeper are not visited by this chain.
				doc.First("Children")
				   .All("BaseComponent")
				   .Where(bc => simpleActionComponents
							   .Contains(bc.GetAttrValue(_xsi + "type", "")))
				   .First("ActionItem")
				   .ForEach(item => { updateMenuItem(item); });

				var searchPanel =
					doc.First("Children")
					   .Where("BaseComponent", _xsi + "type", EComponentType.SearchPanel.ToString())
					   .First("SetExecuteAction");
				// The filter is meant to limit the rewrite to SetExecuteAction elements that
				// currently hold SaveUserSettings, leaving other actions untouched.
				searchPanel.HasValue("SaveUserSettings")
						   .Update("SaveParameters");
			};

			return XElementWrap.Update(containers, updateComponentAction);
		}

		/// <summary>
		/// Repairs QueryExecutionStep connection ids that point to no existing data source
		/// document, by looking the data source up through the step's ConnectionName.
		/// </summary>
		[XmlUpdate(UpdateTypes.ExecutionPlan)]
		[XMLUpdateScript("5.4.0.932", "5.4.0.1038")]
		[SQLUpdateScript("5.4.0.932", "5.4.0.1038")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateDocumentReferencesForQueryExecutionStep(List<XMLContainer> containers)
		{
			var rep = new DBRepository(_work) { UseAudit = false };
			// Built once, before any document is edited, and keyed by document id; only
			// DataSource-category documents are included, so ids of other documents count as
			// missing.
			IDictionary<Guid, DocumentDescriptor> documentNames = rep.GetDocuments()
				.Where(d => d.Category == nameof(UpdateTypes.DataSource))
				.ToDictionary(d => d.Id, d => d);

			Action<XElementWrap> updateComponentAction = doc =>
			{
				foreach (XElementWrap executionStep in doc.First("ExecutionSteps")
					.Where("ExecutionStep", _xsi + "type", "QueryExecutionStep"))
				{
					string id = executionStep.GetAttrValue("ConnectionId", "");
					string cName = executionStep.GetAttrValue("ConnectionName", "");
					Guid guidId;
					// Only a parseable id that is absent from the map is replaced; a known id or
					// an unparseable one is left as it is. Example: ConnectionId points to a
					// deleted source and ConnectionName is "Sales"; the step gets the id of a data
					// source named "Sales", or stays unchanged if there is none.
					if (id != null && Guid.TryParse(id, out guidId) && !documentNames.ContainsKey(guidId))
					{
						// Names are compared with ordinal, case-sensitive equality, and when
						// several data sources share a name the first one in the dictionary's
						// enumeration wins.
						DocumentDescriptor newConnection = documentNames.Values.FirstOrDefault(d => cName == d.Name);
						if (newConnection != null)
						{
							executionStep.UpdateAttr("ConnectionId", newConnection.Id);
						}
					}
				}
			};

			return XElementWrap.Update(containers, updateComponentAction);
		}

		[XmlUpdate(UpdateTypes.SolutionConfigDocument, UpdateTypes.DataSource)]
		[XMLUpdateScript("5.4.0.1038", "5.4.0.1195")]
		[SQLUpdateScript("5.4.0.1038", "5.4.0.1195")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateDocumentReferencesForSolutionConfiguration(List<XMLContainer> containers)
		{
			return UpdateDocumentReferences(containers);
		}

		/// <summary>
		/// Parameter documents and views get separate edits. A nil value is replaced by a ValueType
		/// element set to String, and a non-nil value gets xsi:type xsd:double.
		/// </summary>
		[XmlUpdate(UpdateTypes.Parameter, UpdateTypes.View)]
		[XMLUpdateScript("5.4.0.1195", "5.4.0.1252")]
		[SQLUpdateScript("5.4.0.1195", "5.4.0.1252")]
		[SkipIfNoData]
		public List<XMLContainer> ChangeParameterValueType(List<XMLContainer> containers)
		{
			Action<XElementWrap> updateParameterDocument = doc =>
			{
				// Matches are collected and removed after the loop, so the sequence being
				// enumerated is not changed mid-iteration.
				List<XElementWrap> nilsToRemove = new List<XElementWrap>();
				foreach (var node in doc.All("DefaultValue"))
				{
					if (!String.IsNullOrEmpty(node.GetAttrValue(_xsi + "nil", "")))
					{
						// The new ValueType element is inserted directly before the nil value, so
						// it takes that value's place once the value is removed.
						node.Element.AddBeforeSelf(new XElement("ValueType", "String"));
						nilsToRemove.Add(node);
					}
					else
					{
						// The xsi and xsd prefixes are declared on the root only when a non-nil
						// value is retyped, because the value "xsd:double" needs the xsd prefix to
						// resolve.
						if (doc.Element.Attribute(XNamespace.Xmlns + "xsi") == null)
						{
							doc.Element.Add(new XAttribute(XNamespace.Xmlns + "xsi",
													"http://www.w3.org/2001/XMLSchema-instance"));
						}

						if (doc.Element.Attribute(XNamespace.Xmlns + "xsd") == null)
						{
							doc.Element.Add(new XAttribute(XNamespace.Xmlns + "xsd",
													"http://www.w3.org/2001/XMLSchema"));
						}
						node.UpdateAttr(_xsi + "type", "xsd:double");
					}
				}
				nilsToRemove.ForEach(wrap => wrap.Remove());
			};

			Action<XElementWrap> updateView = doc =>
			{
				// Uses All rather than First, so ParameterDriver components under every Children
				// element are found, not only the top-level ones.
				var parameterDrivers = doc.All("Children")
					.Where("BaseComponent", _xsi + "type", EComponentType.ParameterDriver.ToString())
					.First("ParameterValue");
				List<XElementWrap> nilsToRemove = new List<XElementWrap>();

				// Unlike the parameter edit, the view edit declares both prefixes up front, even
				// when no driver ends up retyped.
				if (doc.Element.Attribute(XNamespace.Xmlns + "xsi") == null)
				{
					doc.Element.Add(new XAttribute(XNamespace.Xmlns + "xsi",
											"http://www.w3.org/2001/XMLSchema-instance"));
				}

				if (doc.Element.Attribute(XNamespace.Xmlns + "xsd") == null)
				{
					doc.Element.Add(new XAttribute(XNamespace.Xmlns + "xsd",
											"http://www.w3.org/2001/XMLSchema"));
				}

				foreach (var node in parameterDrivers)
				{
					if (!String.IsNullOrEmpty(node.GetAttrValue(_xsi + "nil", "")))
					{
						node.Element.AddBeforeSelf(new XElement("ValueType", "String"));
						nilsToRemove.Add(node);
					}
					else
					{
						node.UpdateAttr(_xsi + "type", "xsd:double");
					}
				}
				nilsToRemove.ForEach(wrap => wrap.Remove());
			};
			List<XMLContainer> result = new List<XMLContainer>();
			// Containers are split by descriptor category, so each one receives only the edit that
			// matches its kind.
			result.Add(XElementWrap.Update(containers
						   .Where(container => container.Container.Descriptor.Category == UpdateTypes.Parameter.ToString())
						   .ToList(),
				   updateParameterDocument));
			result.Add(XElementWrap.Update(containers
						   .Where(container => container.Container.Descriptor.Category == UpdateTypes.View.ToString())
						   .ToList(),
				   updateView));
            return result;
		}

		/// <summary>
		/// Turns off UseCustomFormat in the appearance of record series whose roll-up is one of the
		/// two counting aggregates.
		/// </summary>
		[XmlUpdate(UpdateTypes.View)]
		[XMLUpdateScript("5.4.0.1252", "5.4.0.1893")]
		[SQLUpdateScript("5.4.0.1416", "5.4.0.1893")]
		[SkipIfNoData]
		public List<XMLContainer> ChangeUseCustomFormatForRecordSeries(List<XMLContainer> containers)
		{
			Func<string, bool> isCountArggregate = aggrName => (aggrName == "NumberFunctionForEvent" || aggrName == "CountDistinctFunctionForEvent");
			Action<XElementWrap> updateView = doc =>
			{
				doc.First("Children")
					.All("BaseComponent")
					.First("DataDefinition")
					.First("Series")
					.Where("BaseSeries", _xsi + "type", "RecordSeries")
					.Where(ew => isCountArggregate(ew.First("RollUpMethod").First("RollUpType").GetValue("")))
					.First("Appearance")
					.First("UseCustomFormat")
					.Update("false");
			};
			return XElementWrap.Update(containers, updateView);
		}

		/// <summary>
		/// Rewrites a DirectExpressionOperand whose only value pair has First marked xsi:nil="true"
		/// and Second equal to "NULL" into a NullOperand that keeps just ValueType and Name.
		/// </summary>
		[XmlUpdate(UpdateTypes.Record, UpdateTypes.MetricPool, UpdateTypes.MetricStandard,
			UpdateTypes.TranslationTable, UpdateTypes.DataSource, UpdateTypes.MetricDerived)]
		[XMLUpdateScript("5.4.0.1893", "5.4.0.1901")]
		[SQLUpdateScript("5.4.0.1893", "5.4.0.1901")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateNullValueForExpressions(List<XMLContainer> containers)
		{
			Func<XElement, bool> updateNodeFunc = node =>
			{
				bool needsUpdate = false;

				var nodeXsiTypeAttr = node.Attribute(_xsi + "type");
				if (nodeXsiTypeAttr != null && nodeXsiTypeAttr.Value == ExpressionNodeTypes.DirectExpressionOperand.ToString())
				{
					var valuesElement = node.Element("Values");
					if (valuesElement != null)
					{
						var valueElements = valuesElement.Elements("PairOfNullableOfEDatabaseTypeString").ToArray();
						// Requires exactly one pair; a value list with several entries is left
						// alone even if one of them is NULL.
						if (valueElements.Length == 1)
						{
							var firstElem = valueElements.First().Element("First");
							if (firstElem != null)
							{
								var firstNilAttr = firstElem.Attribute(_xsi + "nil");
								if (firstNilAttr != null && firstNilAttr.Value == "true")
								{
									var secondElem = valueElements.First().Element("Second");
									if (secondElem != null && secondElem.Value == "NULL")
									{
										// ValueType and Name are captured before RemoveAll
										// detaches them, then re-added. When they are missing, the
										// defaults String and NULL are created instead.
										var valueTypeElem = node.Element("ValueType");
										if (valueTypeElem == null)
										{
											valueTypeElem = new XElement("ValueType", "String");
										}

										var nameElem = node.Element("Name");
										if (nameElem == null)
										{
											nameElem = new XElement("Name", "NULL");
										}

										if (String.IsNullOrEmpty(nameElem.Value))
										{
											nameElem.Value = "NULL";
										}

										// RemoveAll also strips attributes, which is why xsi:type
										// is added back; Values and any other children are dropped
										// for good.
										node.RemoveAll();
										node.Add(new XAttribute(_xsi + "type", ExpressionNodeTypes.NullOperand.ToString()));
										node.Add(valueTypeElem);
										node.Add(nameElem);

										needsUpdate = true;
									}
								}
							}
						}
					}
				}

				return needsUpdate;
			};

			BaseExpressionUpdater.ProcessDocuments(containers, updateNodeFunc);

			return containers;
		}

		[XmlUpdate(UpdateTypes.Record, UpdateTypes.MetricPool, UpdateTypes.MetricStandard,
			UpdateTypes.TranslationTable, UpdateTypes.DataSource, UpdateTypes.MetricDerived)]
		[XMLUpdateScript("5.4.0.1901", "5.5.0.395")]
		[SQLUpdateScript("5.5.0.140", "5.5.0.395")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateFieldExpressionAlias(List<XMLContainer> containers)
		{
			// For a FieldOperand that has both TableAlias and FieldId, Representation becomes
			// "alias.fieldId". Example: TableAlias "t1", FieldId "Amount", Representation "Amount"
			// gives "t1.Amount". A Representation already containing "t1." anywhere is kept.
			Func<XElement, bool> updateNodeFunc = node =>
			{
				bool needsUpdate = false;

				var nodeXsiTypeAttr = node.Attribute(_xsi + "type");
				if (nodeXsiTypeAttr != null && nodeXsiTypeAttr.Value == ExpressionNodeTypes.FieldOperand.ToString())
				{
					var tableAliasAttr = node.Attribute("TableAlias");
					if (tableAliasAttr != null && !String.IsNullOrEmpty(tableAliasAttr.Value))
					{
						var fieldIdAttr = node.Attribute("FieldId");
						if (fieldIdAttr != null && !String.IsNullOrEmpty(fieldIdAttr.Value))
						{
							var representation = node.Element("Representation");
							if (representation != null && !representation.Value.Contains(tableAliasAttr.Value + "."))
							{
								representation.Value = $"{tableAliasAttr.Value}.{fieldIdAttr.Value}";
								needsUpdate = true;
							}
						}
					}
				}
				return needsUpdate;
			};

			return BaseExpressionUpdater.ProcessDocuments(containers, updateNodeFunc);
		}

		[XmlUpdate(UpdateTypes.MetricPool)]
		[XMLUpdateScript("5.5.0.395", "5.5.0.600")]
		[SQLUpdateScript("5.5.0.407", "5.5.0.600")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateMpats(List<XMLContainer> containers)
		{
			// Replaces the Template's PreAggregation element with an Mpats list placed after
			// Dimensions. Each DimensionItem flagged PreAggregate="true" yields one MpatItem
			// carrying the shared scale, its MPATDBName as DBName, and its Id under DimensionIds.
			Action<XElementWrap> updateMemory = doc =>
			{
				XElementWrap pre = doc.First("Template").First("PreAggregation");
				// Documents without PreAggregation are skipped; removing the element makes a
				// second run leave the document as it is.
				if (!pre.IsEmpty)
				{
					// Scale is read before Remove, and "Default" is used when the attribute is
					// absent.
					string scale = pre.GetAttrValue("Scale", "Default");
					pre.Remove();
					XElementWrap dimensions = doc.First("Template").First("Dimensions");
					doc.First("Template").UpdateAttr("UsePreAggregation", "true");
					XElementWrap mpatsList = dimensions.AddAfterSelf("Mpats");
					dimensions.All("DimensionItem")
						.Where(wrap => wrap.GetAttrValue("PreAggregate", "") == "true")
						.ForEach(wrap =>
						{
							string dbId = wrap.GetAttrValue("MPATDBName", "");
							string dimensionId = wrap.GetAttrValue("Id", "");
							// Each MpatItem gets a fresh random Guid, so ids differ between runs
							// over the same source.
							mpatsList.AddChild("MpatItem")
									.UpdateAttr("Id", Guid.NewGuid())
									.UpdateAttr("DBName", dbId)
									.UpdateAttr("Scale", scale)
									.AddChild("DimensionIds")
									.UpdateChild("string", dimensionId);
							// The migrated flags are dropped from the dimension so that only the
							// new Mpats list carries this information.
							wrap.RemoveAttr("PreAggregate");
							wrap.RemoveAttr("MPATDBName");
						});
				}
			};

			return XElementWrap.Update(containers, updateMemory);
		}

		[XmlUpdate(UpdateTypes.Record, UpdateTypes.MetricPool, UpdateTypes.MetricStandard, UpdateTypes.TranslationTable,
			UpdateTypes.MetricDerived)]
		[XMLUpdateScript("5.5.0.600", "5.5.0.601")]
		[SkipIfNoData]
		public List<XMLContainer> UpdateDocumentReferenceForStoredConstantAndCalendar(List<XMLContainer> containers)
		{
			// Maps calendar names to ids, keeping the first id seen for a duplicated name. When
			// the lookup delegate is null the map stays empty, and no operand is changed.
			var constNames = new Dictionary<string, Guid>();
			if (_getInsightObjectNamesByCategories != null)
			{
				foreach (KeyValuePair<Guid, string> pair in _getInsightObjectNamesByCategories(nameof(UpdateTypes.Calendar)))
				{
					if (!constNames.ContainsKey(pair.Value))
					{
						constNames.Add(pair.Value, pair.Key);
					}
				}
			}

			return UpdateDocumentReferenceForCalendar(containers, constNames);
		}

		/// <summary>
		/// For each CalendarOperand whose Name is found in the map, the Name element is replaced by
		/// a Calendar child holding the id (hyphenated "D" format) and the name. Operands with an
		/// unknown or missing name are left untouched.
		/// </summary>
		public static List<XMLContainer> UpdateDocumentReferenceForCalendar(List<XMLContainer> containers, Dictionary<string, Guid> idByCalendarName)
		{
			Func<XElement, bool> updateNodeFunc = node =>
			{
				bool needsUpdate = false;

				var nodeXsiTypeAttr = node.Attribute(_xsi + "type");
				if (nodeXsiTypeAttr != null && nodeXsiTypeAttr.Value == ExpressionNodeTypes.CalendarOperand.ToString())
				{
					var name = "";
					XElement nameNode = node.Element("Name");
					if (nameNode != null && idByCalendarName.TryGetValue(nameNode.Value, out Guid calendarId))
					{
						name = nameNode.Value;
						nameNode.Remove();

						XElement calendarElement = new XElement("Calendar");
						calendarElement.Add(new XAttribute("Id", calendarId.ToString("D")));
						calendarElement.Add(new XAttribute("Name", name));
						node.Add(calendarElement);

						needsUpdate = true;
					}
				}
				return needsUpdate;
			};

			return BaseExpressionUpdater.ProcessDocuments(containers, updateNodeFunc);
		}

		[XmlUpdate(UpdateTypes.Record, UpdateTypes.MetricPool, UpdateTypes.MetricStandard, UpdateTypes.TranslationTable,
			UpdateTypes.MetricDerived)]
		[XMLUpdateScript("5.5.0.601", "5.5.0.602")]
		[SQLUpdateScript("5.5.0.601", "5.5.0.602")]
		[SkipIfNoData]
		public static List<XMLContainer> UpdateDocumentReferenceStoredConstant(List<XMLContainer> containers)
		{
			// For each StoredConstant with a parseable ConstantId, the ConstantId, Name and
			// ValueType children are removed and replaced by one Constant element with Id and Name
			// attributes. Without a Name element, the Name attribute is "".
			Func<XElement, bool> updateNodeFunc = node =>
			{
				bool needsUpdate = false;
				var nodeXsiTypeAttr = node.Attribute(_xsi + "type");
				if (nodeXsiTypeAttr != null && nodeXsiTypeAttr.Value == ExpressionNodeTypes.StoredConstant.ToString())
				{
					XElement constIdNode = node.Element("ConstantId");
					// An unparseable or missing ConstantId leaves the node as it was, so the old
					// elements stay in place.
					if (constIdNode != null && Guid.TryParse(constIdNode.Value, out Guid constId))
					{
						constIdNode.Remove();
						var name = "";
						XElement nameNode = node.Element("Name");
						if (nameNode != null)
						{
							name = nameNode.Value;
							nameNode.Remove();
						}

						XElement valueTypeNode = node.Element("ValueType");
						if (valueTypeNode != null)
						{
							valueTypeNode.Remove();
						}

						XElement constantElement = new XElement("Constant");
						constantElement.Add(new XAttribute("Id", constId.ToString("D")));
						constantElement.Add(new XAttribute("Name", name));
						node.Add(constantElement);

						needsUpdate = true;
					}
				}

				return needsUpdate;
			};

			return BaseExpressionUpdater.ProcessDocuments(containers, updateNodeFunc);
		}

		[XmlUpdate(UpdateTypes.View)]
		[XMLUpdateScript("5.5.0.602", "5.5.0.603")]
		[SQLUpdateScript("5.5.0.602", "5.5.0.603")]
		[SkipIfNoData]
		public static List<XMLContainer> UpdateParetoAppearanceForViews(List<XMLContainer> containers)
		{
			// Retypes the YAxis of every ParetoAppearance found on top-level components to
			// ParetoYAxis, leaving other appearance types unchanged.
			Action<XElementWrap> updateMemory = doc =>
			{
				doc.First("Children")
					.All("BaseComponent")
					.First("Appearances")
					.Where("BaseComponentAppearance", _xsiType, "ParetoAppearance")
					.First("YAxis")
					.ForEach(W =>
					{
						W.UpdateAttr(_xsiType, "ParetoYAxis");
					});
			};
			return XElementWrap.Update(containers, updateMemory);
		}
	}
}
