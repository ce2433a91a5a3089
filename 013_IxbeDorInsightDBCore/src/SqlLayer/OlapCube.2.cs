/*
 * References an existing OLAP cube by name. Its MDX is just the name in square brackets, and
 * visitors are dispatched to VisitOlapCubeValue.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Ссылка на существующий куб OLAP системы.
    /// </summary>
    [DebuggerDisplay("Name={FormatName(Name)}")]
    public sealed class OlapCube : OlapCode
    {
        /// <summary>
        /// Создание нового экземпляра объекта <see cref="OlapCube"/> по имени куба.
        /// </summary>
        /// <param name="name">Имя куба. Должно быть непустым значением.</param>
        public OlapCube(string name)
        {
            // Refusing null or empty names here lets GetMdx and the debugger display call
            // FormatName, which throws on such input.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
        }

        /// <summary>
        /// Имя куба.
        /// </summary>
        public string Name { get; private set; }

        protected override string GetMdx(QueryEnvironment environment)
        {
            // A name of "Sales" renders as "[Sales]"; a name that is already bracketed is kept as
            // it is.
            string result = FormatName(Name);

            return result;
        }

        #region Explicit implementation of ISqlLayerVisitable interface

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            // Both visitor overloads throw ArgumentNullException for a null visitor before
            // dispatching to it.
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.VisitOlapCubeValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            return visitor.VisitOlapCubeValue(this, context);
        }

        #endregion Explicit implementation of ISqlLayerVisitable interface
    }
}
