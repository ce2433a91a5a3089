/*
 * Builds a read-only graph from a process definition, all in the private constructor reached
 * through Create. Steps become nodes whose successors come from the transitions, and start and
 * any-place nodes are filtered out of them. Nonzero transition tolerances are indexed by source
 * and sink step number. Sub-processes are collected with a map from each step to the one
 * sub-process holding it. Every property is set once here and exposed through read-only wrappers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using Process = IxbeDor.Insight.DataDefs.Process.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    [Serializable]
    public sealed class ProcessGraph
    {
        /// <summary>
        /// The successor lists must be filled from the transitions before Node.Build reads them, so
        /// the transition loop has to stay ahead of the node construction.
        /// </summary>
        private ProcessGraph( Process process )
        {
            if( process is null )
                throw new ArgumentNullException( nameof( process ) );

            // Used only to resolve a transition's sink number to its step object, keyed by Number
            // through GetKeyForItem.
            var processStepCollection = new ProcessStepCollection( process.Steps );
            // Every step starts with an empty successor list, so the lookup passed to Node.Build
            // finds an entry for each step; a repeated step number makes ToDictionary throw.
            var nextSteps = process.Steps.ToDictionary ( item => item.Number, item => new List<ProcessStep>() );
            foreach( var transition in process.Transitions )
            {
                // A transition counts only when both its source and sink are known steps; others
                // are dropped silently, e.g. a transition from step 1 to step 9 adds nothing when
                // there is no step 9.
                if( nextSteps.TryGetValue( transition.SourceNumber, out var transitions ) &&
                    processStepCollection.TryGetItem ( transition.SinkNumber, out var item ) )
                {
                    transitions.Add ( item );
                }
            }

            Nodes = Node.Build<int, ProcessStep> ( process.Steps, step => nextSteps[ step.Number ], step => step.Number );

            StartNodes = Node.ToNodeCollection ( Nodes.Where ( item => item.IsStart() ) ).AsReadOnly();
            AnyPlaceNodes = Node.ToNodeCollection ( Nodes.Where ( item => item.IsAnyPlace() ) ).AsReadOnly();

            // Steps are rebuilt from the node values, so this collection holds exactly the steps
            // that made it into Nodes.
            var stepCollection = new ProcessStepCollection( Nodes.Select( item => item.Value ) );
            Steps = new ReadOnlyKeyedItemCollection<int, ProcessStep>( stepCollection );

            // A tolerance of zero gets no entry; the rest are keyed by a (source, sink) tuple,
            // which compares by value, and read as seconds, so 90 becomes 00:01:30.
            var toleranceValues = from item in process.Transitions
                                  where item.Tolerance != 0
                                  let kvp = new { item, key = Tuple.Create ( item.SourceNumber, item.SinkNumber ) }
                                  let value = new { kvp.item, kvp.key, tolerance = TimeSpan.FromSeconds( kvp.item.Tolerance ) }
                                  select Pair.Create ( value.key, value.tolerance );

            Tolerances = toleranceValues.ToDictionary().AsReadOnly();


            if( process.SubProcesses.Any() )
            {
                var subProcesses = from item in process.SubProcesses select new SubProcess ( item.Id, item.Name, item.Steps );

                SubProcesses = ToCollection ( subProcesses );

                // Inverts membership: with A = {1, 2} and B = {3} the map is 1→A, 2→A, 3→B; if B
                // also held 2, Single throws because step 2 would belong to two sub-processes.
                var map = from item in SubProcesses
                          from step in item.Steps
                          group item by step into g
                          select new
                          {
                              item = g.Single(),             // this is the subprocess
                              step = g.Key,
                          };

                SubProcessesMap = map.ToDictionary ( item => item.step, item => item.item ).AsReadOnly();
            }
            else
            {
                // Shared empty instances stand in when the process has no sub-processes, so both
                // properties are never null.
                SubProcesses = ReadOnlySubProcessCollection.Empty;
                SubProcessesMap = Sequence.EmptyReadOnlyDictionary<int, SubProcess>();
            }
        }

        // -------------------------------------------------------------------
        public ReadOnlyNodeCollection<int, ProcessStep> Nodes { get; }
        public ReadOnlyNodeCollection<int, ProcessStep> StartNodes { get; }
        public ReadOnlyNodeCollection<int, ProcessStep> AnyPlaceNodes { get; }
        public ReadOnlyKeyedItemCollection<int, ProcessStep> Steps { get; }
        public ReadOnlyDictionary<Tuple<int, int>, TimeSpan> Tolerances { get; }
        public ReadOnlySubProcessCollection SubProcesses { get; }
        public ReadOnlyDictionary<int, SubProcess> SubProcessesMap { get; }

        // -------------------------------------------------------------------
        public Node<int, ProcessStep> this[ int step ] => Nodes[ step ];

        // -------------------------------------------------------------------
        public static ProcessGraph Create( Process process ) => new ProcessGraph ( process );

        // -------------------------------------------------------------------
        private static ReadOnlySubProcessCollection ToCollection( IEnumerable<SubProcess> items ) => new ReadOnlySubProcessCollection ( new SubProcessCollection ( items ) );

        [Serializable]
        private sealed class ProcessStepCollection : KeyedItemCollection<int, ProcessStep>
        {
            public ProcessStepCollection() { }

            public ProcessStepCollection( IEnumerable<ProcessStep> items )
                : base( items, null )
            { }

            /// <summary>
            /// Keys steps by Number; a null step throws instead of being stored.
            /// </summary>
            protected override int GetKeyForItem( ProcessStep item ) => item is null ? throw new ArgumentNullException( nameof( item ) ) : item.Number;
        }

        [DebuggerDisplay( "{DebuggerDisplay}" )]
        public sealed class SubProcess
        {
            /// <summary>
            /// A null name becomes empty and null steps become an empty set; repeated step numbers
            /// collapse into one entry.
            /// </summary>
            public SubProcess( Guid id, string name, IEnumerable<int> steps )
            {
                Id = id;
                Name = name ?? string.Empty;
                Steps = steps?.ToHashSet()?.AsReadOnly() ?? Sequence.EmptyReadOnlyHashSet<int>();
            }

            // -----------------------------------------------------------------
            public Guid Id { get; }
            public string Name { get; }
            public ReadOnlyHashSet<int> Steps { get; }

            // -----------------------------------------------------------------
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string DebuggerDisplay => $"{Name}, [{string.Join ( ", ", Steps )}]";
        }

        private sealed class SubProcessCollection : KeyedItemCollection<Guid, SubProcess>
        {
            public SubProcessCollection() { }

            public SubProcessCollection( IEnumerable<SubProcess> items )
                : base( items, null )
            { }

            /// <summary>
            /// Sub-processes are keyed by Id, so lookups in SubProcesses go by Guid while
            /// SubProcessesMap goes by step number.
            /// </summary>
            protected override Guid GetKeyForItem( SubProcess item ) => item is null ? throw new ArgumentNullException( nameof( item ) ) : item.Id;
        }

        public sealed class ReadOnlySubProcessCollection : ReadOnlyKeyedItemCollection<Guid, SubProcess>
        {
            internal ReadOnlySubProcessCollection( KeyedItemCollection<Guid, SubProcess> items )
                : base( items )
            { }

            /// <summary>
            /// Created once and returned by the graph constructor for every process without
            /// sub-processes.
            /// </summary>
            public static ReadOnlySubProcessCollection Empty { get; } = new ReadOnlySubProcessCollection ( new SubProcessCollection () );
        }
    }
}
