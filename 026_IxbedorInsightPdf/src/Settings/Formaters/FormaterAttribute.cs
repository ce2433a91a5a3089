/*
 * Names a formatter type on a property or a class; GetFormater checks the property first, then its
 * type.
 */
using System;

namespace Ixbedor.Insight.Pdf.Settings.Formaters
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    internal class FormaterAttribute : Attribute
    {
        public Type Formater { get; }

        public FormaterAttribute(Type formater)
        {
            Formater = formater;
        }
    }
}
