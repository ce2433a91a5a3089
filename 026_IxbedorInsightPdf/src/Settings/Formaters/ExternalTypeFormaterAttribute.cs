/*
 * Marks a formatter class that SettingValueFormaters registers at startup for the type ForType,
 * such as Size.
 */
using System;

namespace Ixbedor.Insight.Pdf.Settings.Formaters
{
    [AttributeUsage(AttributeTargets.Class)]
    internal class ExternalTypeFormaterAttribute : Attribute
    {
        public Type ForType { get; }

        public ExternalTypeFormaterAttribute(Type forType)
        {
            ForType = forType;
        }
    }
}
