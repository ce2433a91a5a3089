/*
 * Handles two kinds of change notification for a project: document edits and completed data loads.
 * OnDocumentChanged turns created, changed or deleted documents into processing object ids and,
 * when any result, clears the component time cache and the readers cache for the project on
 * background tasks. OnDataChanged records load-balancing info, expands each loaded container with
 * the metrics a metric pool generates, clears the caches, stores per-object load times on the
 * project holder and sends updates to the data processing service when one is set.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ServiceModel.Activation;


using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;

using IxbeDor.Insight.DBCore;

using DataDefs = IxbeDor.Insight.DataDefs;
using DataProcessing = IxbeDor.Insight.DataProcessing;
using Storage = IxbeDor.Insight.Storage;

namespace WcfDataService.Code
{
	public partial class ServiceProvider : IServiceProvider, IProgramType
	{
		#region Events

		internal void OnDocumentChanged(ComponentToken token, DocumentChangedArgs documentChangedArgs)
		{
			if (token == null)
				throw new ArgumentNullException("token");
			if (documentChangedArgs == null)
				throw new ArgumentNullException("documentChangedArgs");

			#region Local Functions

			// For a MetricPool, yields the pool's own id followed by the ids of its generated
			// metrics; any other item yields only its own id.
			var getDependentOnObjectsFromChildren = new Func<IIdentifiable, IEnumerable<DataProcessing.ObjectId>>(value =>
			{
				var holder = value as MetricPool;
				if (holder != null)
				{
					var generated = holder.GeneratedMetrics.Select(metric => metric.ObjectId());
					return Sequence.Single(holder.ObjectId()).Concat(generated);
				}
				else
				{
					return Sequence.Single(ObjectId.Create(value));
				}
			});
			// Keeps only IDimensionItemsHolder items; a null sequence gives an empty result rather
			// than null.
			var getChangedObjectsFromChildren = new Func<IEnumerable<IIdentifiable>, IEnumerable<DataProcessing.ObjectId>>(items =>
			{
				return items?
					.Where(item => item is IDimensionItemsHolder)
					.SelectMany(item => getDependentOnObjectsFromChildren(item), (item, id) => id) ?? Enumerable.Empty<DataProcessing.ObjectId>();
			});

			System.Collections.Generic.IEnumerable<DataProcessing.ObjectId> changedObjects = null;
			switch (documentChangedArgs.Operation)
			{
				case EOperationType.Create:
					// On create only swimlane groups and process filter definitions count.
					// Descriptors are used when present; otherwise documents are classified with
					// TryGetObjectType, and one whose type can't be resolved is dropped because a
					// null objectType equals neither value.
					changedObjects = documentChangedArgs.Descriptors != null
						? documentChangedArgs.Descriptors
							.Where(item => item.Category == "SwimlaneGroup" || item.Category == "ProcessFilterDefinition")
							.Select(item => ObjectId.Create(item, item.Category))
						: documentChangedArgs.Documents
							.Select(item => new { item, objectType = ObjectId.TryGetObjectType(item) })
							.Where(a => a.objectType == DataProcessing.ObjectType.SwimlaneGroup || a.objectType == DataProcessing.ObjectType.ProcessFilterDefinition)
							.Select(a => ObjectId.Create(a.item, a.objectType.Value));
					break;

				case EOperationType.Change:
					changedObjects = getChangedObjectsFromChildren(documentChangedArgs.Documents);
					break;

				case EOperationType.Delete:
					changedObjects = getChangedObjectsFromChildren(documentChangedArgs.Descriptors);
					break;
			}

			// Materialised once so the background tasks work on a fixed list instead of re-running
			// the query. The switch has no default, so any other operation leaves this null and
			// skips cache clearing.
			var changedObjectsList = changedObjects?.ToList();
			#endregion // Local Functions

			if (changedObjectsList != null && changedObjectsList.Any())
			{
				// Both caches are cleared on fire-and-forget tasks, so the handler can return
				// before clearing finishes and their exceptions are not caught here.
				System.Threading.Tasks.Task.Run(() => { ComponentTimeCalculatorCached.Instance.ClearCache(token.ProjectId); });
				System.Threading.Tasks.Task.Run(() => { ReadersCache.Clear(token.ProjectId, changedObjectsList); });
			}
		}

		internal void OnDataChanged(ComponentToken token, Storage.InfoContainer[] infos = null)
		{
			if (token == null)
				throw new ArgumentNullException("token");
			try
			{
				var projectHolder = GetProjectHolder(token);

				#region LoadBalancing
				if (LoadBalancingEnabled)
				{
					LoadBalancerProvider.SaveDataLoadInfo(projectHolder.Project);
				}
				#endregion

				#region Work with cache ClearCache
				// If the container's document loads, the container is updated in place with the
				// stored id and name. A MetricPool also adds one Metric container per generated
				// metric, carrying the pool's DatLoadTime; a pool with two generated metrics
				// yields three containers.
				var addChildren = new Func<Storage.InfoContainer, IEnumerable<Storage.InfoContainer>>(container =>
				{
					#region Local Functions
					var getInfoFromObject = new Func<DocumentReferenceBase, Storage.InfoContainer>(reference =>
					{
						return new Storage.InfoContainer(Storage.EExecuteObject.Metric, reference.Id)
						{
							Name = reference.Name,
							DatLoadTime = container.DatLoadTime,
						};
					});
					#endregion // Local Functions

					if (projectHolder.Work.TryLoadDocument(container.ObjectId, container.Name, out DataDefs.DocumentModels.DocumentBase doc))
					{
						container.ObjectId = doc.Id;
						container.Name = doc.Name;

						if (doc is DataDefs.DocumentModels.MetricPool holder)
						{
							var generatedMetrics = holder.GeneratedMetrics.Select(metric => getInfoFromObject(metric));
							return Sequence.Single(container).Concat(generatedMetrics);
						}
					}

					return Sequence.Single(container);
				});

				// Null infos count as empty, and only document types present in ExecuteObjectTypes
				// are kept.
				var changed = (infos ?? new Storage.InfoContainer[0])
					.Where(item => ExecuteObjectTypes.ContainsKey(item.DocumentType))
					.SelectMany(item => addChildren(item), (item, info) => info)
					.ToArray();
				if (changed.Any())
				{
					// Unlike the readers cache below, this cache is cleared synchronously, with
					// the full expanded set of containers.
					ComponentTimeCalculatorCached.Instance.ClearCache(token.ProjectId, changed);

					var changedObjectIds = changed
						.Select(item => new { item, objectType = ExecuteObjectTypes[item.DocumentType] })
						.Select(a => new DataProcessing.ObjectId(a.item.ObjectId, a.item.Name, a.objectType))
						.ToList();
					System.Threading.Tasks.Task.Run(() => { ReadersCache.Clear(token.ProjectId, changedObjectIds); });

					foreach (var info in changed)
					{
						// Containers with an empty id are skipped so nothing is stored under
						// Guid.Empty; a repeated id keeps the last container's load time.
						if (info.ObjectId != Guid.Empty)
						{
							projectHolder.DataLoadTimes[info.ObjectId] = info.DatLoadTime;
						}
					}
				}
				#endregion
				// Обновлеяем данные, хранящиеся в памяти Ixbedor.Insight.Node.
				if (DataProcessingService != null)
				{
					var project = GetProject(token.ProjectId, token.SessionId);
					// Builds updates from the original infos, not from the expanded changed array.
					var updates = GetUpdatesFromInfoContainers(project, infos);
					if (updates != null && updates.Any())
					{
						System.Threading.Tasks.Task.Run(() => { DataProcessingService.UpdateData(updates); });
					}
				}
			}
			catch (Exception e)
			{
				// Any failure inside the try is logged and swallowed; only the null token check
				// above, outside the try, still throws.
				Logger.Error("Can`t process method \"DataLoadComplete\" ", e);
			}
		}
		#endregion // Events
	}
}
