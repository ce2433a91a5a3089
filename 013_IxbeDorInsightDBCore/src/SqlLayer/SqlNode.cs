using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// One element of a SQL tree (Owner) with the node of the element it sits in (Parent).
    /// </summary>
    public sealed class SqlNode
    {
        private SqlNode(ISqlCode owner, SqlNode parent)
        {
            Owner = owner;
            Parent = parent;
        }

        public ISqlCode Owner { get; }

        /// <summary>
        /// Null for the root.
        /// </summary>
        public SqlNode Parent { get; }

        /// <summary>
        /// The nodes of the tree under root, root first, each node before its children.
        /// </summary>
        public static IEnumerable<SqlNode> Preorder(ISqlLayerVisitable root)
        {
            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            var collector = new Collector();
            root.AcceptVisitor(collector, null);
            return collector.Nodes;
        }

        private sealed class Collector : SqlLayerVisitor<SqlNode>
        {
            public List<SqlNode> Nodes { get; } = new List<SqlNode>();

            protected override SqlNode OnCodeVisiting(ISqlCode value, SqlNode context, out bool continueVisiting)
            {
                var node = new SqlNode(value, context);
                Nodes.Add(node);
                continueVisiting = true;
                return node;
            }

            protected override SqlNode OnCodeVisited(ISqlCode value, SqlNode context)
            {
                return context?.Parent;
            }
        }
    }
}
