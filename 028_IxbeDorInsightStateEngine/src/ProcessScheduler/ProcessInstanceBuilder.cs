/*
 * Builds a process instance, either from nothing or by extending an existing instance with new
 * steps. AddStep records each transition as a ProcessStepItem, adds that step's length to
 * FullPathLength and merges in the step's variables. Build optionally applies the graph's
 * tolerances to the recorded steps, then folds them one by one through ProcessStep. That fold
 * carries the evolving instance and one shared list of step keys. The list starts from the
 * existing instance's sequence and ends up written to the result as sequence and collapsed
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using Node = IxbeDor.Insight.DataProcessing.Node<int, IxbeDor.Insight.DataDefs.Process.ProcessStep>;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.StateEngine.ProcessScheduler
{
	/// <summary>
	///     Инструмент для создания и изменения процессов.
	/// </summary>
	public sealed class ProcessInstanceBuilder
	{
		/// <summary>
		///     Создает новый конструктор процессов.
		/// </summary>
		/// <param name="graph">Граф процессов.</param>
		/// <param name="instanceId"> Уникальный идентификатор процесса.</param>
		/// <exception cref="ArgumentNullException">
		///     Значение параметра <paramref name="graph" /> не указано.
		/// </exception>
		/// <remarks>
		///     <para>
		///         Если параметру <paramref name="instanceId"/> не задано значение
		///         специально, то он создается автоматически.
		///     </para>
		/// </remarks>
		public ProcessInstanceBuilder(ProcessGraph graph, Guid? instanceId = null)
		{
			if (graph == null)
			{
				throw new ArgumentNullException("graph");
			}

			Graph = graph;

			IsNew = true;

			// When no id is passed, a fresh Guid identifies the new instance.
			InstanceId = instanceId ?? Guid.NewGuid();

			Variables = DictionaryExtensions.Empty<string, object>();

			StepsCore = new List<ProcessStepItem>();
			// Steps is a read-only view over StepsCore, so every step added by AddStep is visible
			// through Steps without exposing the list for mutation.
			Steps = StepsCore.AsReadOnly();

			FullPathLength = 0;
		}

		/// <summary>
		///     Создает новый конструктор процессов.
		/// </summary>
		/// <param name="graph">Граф процессов.</param>
		/// <param name="instance">Экземпляр процесса.</param>
		/// <exception cref="ArgumentNullException">
		///     Значение параметра <paramref name="graph" /> не указано.
		///     Или параметр <paramref name="instance" /> не указано.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     Значение поля FullPath параметра <paramref name="instance" /> не указано.
		/// </exception>
		public ProcessInstanceBuilder(ProcessGraph graph, ProcessInstanceItem instance)
		{
			if (graph == null)
			{
				throw new ArgumentNullException("graph");
			}

			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			// FullPath is required because its length seeds FullPathLength below.
			if (!instance.FullPath.HasValue)
			{
				throw new ArgumentException(
					string.Format("Field {0} does not have a value.", "FullPath"),
					"instance");
			}

			Graph = graph;

			IsNew = false;

			Instance = instance;
			
			InstanceId = Instance.InstanceId;
			
			// Keys listed in ProcessMetadata.KnownProperties are metadata, not user variables, and
			// are dropped here.
			Variables = GetVariables(Instance.Properties).AsReadOnly();

			StepsCore = new List<ProcessStepItem>();
			Steps = StepsCore.AsReadOnly();

			// FullPathLength continues from the existing path, and AddStep adds the length of each
			// new step to it.
			FullPathLength = Instance.FullPath.Value.Length;
		}

		/// <summary>
		///     Возвращает признак того является ли процесс новым.
		/// </summary>
		public bool IsNew { get; private set; }

		/// <summary>
		///     Возвращает уникальный идентификатор процесса.
		/// </summary>
		public Guid InstanceId { get; private set; }

		/// <summary>
		///     Возвращает переменные процесса.
		/// </summary>
		public ReadOnlyDictionary<string, object> Variables { get; private set; }

		private ProcessGraph Graph { get; set; }

		private ProcessInstanceItem Instance { get; set; }

		private IList<ProcessStepItem> StepsCore { get; set; }

		/// <summary>
		///     Возвращает список добавленных шагов.
		/// </summary>
		public IReadOnlyList<ProcessStepItem> Steps { get; private set; }

		/// <summary>
		///     Возвращает длину полного пути шагов.
		/// </summary>
		public int FullPathLength { get; private set; }

		/// <summary>
		/// Copies every entry of source whose key is not in ProcessMetadata.KnownProperties into a
		/// new dictionary and throws on a null source.
		/// </summary>
		private static IDictionary<string, object> GetVariables(IDictionary<string, object> source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			var variables = new Dictionary<string, object>(source.Count);

			foreach (KeyValuePair<string, object> variable in source)
			{
				if (!ProcessMetadata.KnownProperties.Contains(variable.Key))
				{
					variables.Add(variable.Key, variable.Value);
				}
			}

			return variables;
		}

		/// <summary>
		/// Used by AddStep as the copy source when no variables are passed, so the step's property
		/// dictionary can always be built.
		/// </summary>
		private static readonly ReadOnlyDictionary<string, object> EmptyVariables =
			Sequence.EmptyReadOnlyDictionary<string, object>();

		/// <summary>
		///     Добавляет шаг к списку шагов процессов.
		/// </summary>
		/// <param name="step">Шаг.</param>
		/// <param name="time">Время перехода.</param>
		/// <param name="key">Ключ.</param>
		/// <param name="variables">Переменны процесса.</param>
		/// <returns>Старые переменные процесса.</returns>
		public ReadOnlyDictionary<string, object> AddStep(int step, DateTime time, object key = null, IDictionary<string, object> variables = null)
		{
			// Resolves the step number to its graph node, whose Key and TitleOrEvent are stored on
			// the step.
			Node current = Graph[step];

			// The Changed and Step entries are added with Add, so a variables dictionary that
			// already holds either key makes Dictionary throw ArgumentException.
			var properties = new Dictionary<string, object>(variables ?? EmptyVariables)
			{
				{ ProcessMetadata.Changed.Key, time }, 
				{ ProcessMetadata.Step.Key, current.Key }
			};

			var attributes = new Dictionary<string, object>(ProcessMetadata.StepAttributes.Count)
			{
				{ ProcessMetadata.StepName.Key, current.Value.TitleOrEvent }, 
				{ ProcessMetadata.Key.Key, key as string ?? Convert.ToString(key, CultureInfo.InvariantCulture) }
			};

			var item = new ProcessStepItem(InstanceId, properties, attributes);

			StepsCore.Add(item);

			FullPathLength += ProcessExtensions.GetPathStepLength(current.Key);

			// The variables from before this step are returned, so the caller can compare them
			// with the merged result.
			ReadOnlyDictionary<string, object> oldVariables = Variables;
			
			Variables = Variables.MergeProperties(variables);

			return oldVariables;
		}

		/// <summary>
		///     Выполняет построение экземпляра процесса.
		/// </summary>
		/// <returns>Экземпляр процесса.</returns>
		public ProcessInstanceItem Build()
		{
			// If no steps were added, an existing instance is returned unchanged, while a new
			// instance cannot be built and throws.
			if (!Steps.Any())
			{
				if (IsNew)
				{
					throw new InvalidOperationException(
						string.Format(
							"There are no steps in instance builder for a new instance with InstanceId = {0}.",
							InstanceId));
				}

				return Instance;
			}

			IEnumerable<ProcessStepItem> steps;
			IList<int> sequence;

			// Tolerances are applied only when the graph defines any, and only to the newly added
			// steps.
			if (Graph.Tolerances.Any())
			{
				steps = Graph.ApplyTolerance(Steps);
			}
			else
			{
				steps = Steps;
			}

			// The history of the existing instance comes first, so new step keys are appended
			// after it. For example, sequence [1, 2] plus steps with keys 3 and 4 gives [1, 2, 3,
			// 4].
			if (Instance != null)
			{
				sequence = new List<int>(Instance.Sequence.Count + steps.Count());

				sequence.AddRange(Instance.Sequence);
			}
			else
			{
				sequence = new List<int>(steps.Count());
			}

			// The seed Instance is null for a new instance, so the first ProcessStep call creates
			// it. The Sequence list is the same object throughout and is filled by ProcessStep.
			// The final selector writes it onto the last instance.
			return steps.Aggregate(
				new
				{
					Instance,
					Sequence = sequence
				},
				(acc, step) =>
				new 
				{ 
					Instance = ProcessStep(Graph, acc.Instance, step, acc.Sequence),
					Sequence = acc.Sequence
				},
				acc =>
				acc.Instance.Update(
					sequence: acc.Sequence.ToSequenceString(),
					collapsed: acc.Sequence.ToCollapsedSequenceString()));
		}

		private static ProcessInstanceItem ProcessStep(ProcessGraph graph, ProcessInstanceItem instance, ProcessStepItem step, IList<int> sequence)
		{
			if (graph == null)
			{
				throw new ArgumentNullException("graph");
			}

			if (step == null)
			{
				throw new ArgumentNullException("step");
			}

			if (sequence == null)
			{
				sequence = new List<int>();
			}

			// This view is taken before the current key is added, so PreviousStep sees only the
			// earlier steps.
			IReadOnlyList<int> readOnlySequence = (sequence as IReadOnlyList<int>) ?? sequence.AsReadOnly();

			Node current = graph[step.Step.Value];

			bool isFinished = instance != null && instance.IsFinished.Value;

			int? instanceStep = instance != null ? instance.Step.Value : default(int?);

			DateTime? instanceChanged = instance != null ? instance.Changed.Value : default(DateTime?);

			int? previousStep = current.PreviousStep(instanceStep, readOnlySequence);

			// The first step gets ordinal 0, and each later step gets the previous ordinal plus
			// one.
			int stepOrdinal = instance != null ? instance.StepOrdinal.Value + 1 : 0;

			// A step that arrives after the instance finished marks it reopened, and a reopened
			// instance stays reopened.
			bool isReopened =
				(instance != null ? instance.IsReopened.Value : false) || isFinished;

			// Once the instance is a violator it stays one; otherwise the node decides from the
			// previous step and whether the instance had finished.
			bool isViolator = instance != null && instance.IsViolator.Value
				? true
				: current.IsViolator(previousStep, isFinished);

			bool isFinish = current.IsFinish();

			DateTime created = instance != null ? instance.Created.Value : step.Changed.Value;

			DateTime changed = step.Changed.Value;

			int currentStep = current.CurrentStep(instanceStep);

			// The current key is appended only after PreviousStep has used the sequence, which
			// keeps the current step out of its own lookup.
			sequence.Add(current.Key);

			// For the first step, a new instance is built from the updated step, with ordinal 0,
			// IsReopened false and the step as its only entry.
			if (instance == null)
			{
				var newItem = step.Update(
					isViolator,
					isFinish,
					created,
					default(Optional<DateTime>),
					default(Optional<int>),
					default(Optional<string>),
					default(Optional<string>),
					previousStep,
					stepOrdinal,
					default(DateTime?));

				return new ProcessInstanceItem(
					newItem.InstanceId,
					newItem.Properties,
					new Dictionary<string, object>(2)
					{
						{ ProcessMetadata.Ordinal.Key, stepOrdinal },
						{ ProcessMetadata.IsReopened.Key, false }
					},
					null,
					new[] { newItem });
			}

			// The step's properties are merged over the instance's properties, and then the
			// computed flags and creation time replace whatever the merge produced.
			var properties = instance.Properties.MergeProperties(step.Properties).
				ToDictionary(null);
			
			properties[ProcessMetadata.IsViolator.Key] = isViolator;
			
			properties[ProcessMetadata.IsFinished.Key] = isFinish;
			properties[ProcessMetadata.Created.Key] = created;

			// The step's attributes record where the transition came from, meaning the previous
			// step and the instance's previous change time, along with its ordinal.
			var attributes = new Dictionary<string, object>(step.Attributes)
			{
				{ ProcessMetadata.PreviousStep.Key, previousStep },
				{ ProcessMetadata.Ordinal.Key, stepOrdinal },
				{ ProcessMetadata.PreviousTime.Key, instanceChanged }
			};
			
			var newStep = new ProcessStepItem(step.InstanceId, properties, attributes);
			
			return instance.Update(
				isViolator,
				isFinish,
				created,
				changed,
				currentStep,
				stepOrdinal,
				isReopened,
				properties: properties,
				newSteps: new[] { newStep });
		}
	}
}
