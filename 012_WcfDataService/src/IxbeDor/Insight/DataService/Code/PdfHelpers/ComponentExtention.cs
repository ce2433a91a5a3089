/*
 * Extension helpers that decide whether a component is printed and describe it for logging. A
 * component prints only when it is visible, ComponentDescriptor marks its appearance as printable,
 * and its print settings enable printing.
 */
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataService.Code.PdfHelpers
{
    public static class ComponentExtention
    {
        public static bool IsPrintable(this BaseComponent component)
        {
            return component.ComponentAppearance.IsVisible && ComponentDescriptor.IsPrintable(component.ComponentAppearance) && component.ComponentAppearance.PrintSettings.PrintComponent;
        }

        public static string ShortInfo(this BaseComponent component)
        {
            var componentType = component.ComponentAppearance.ComponentType;
            var name = component.Name;
            var printable = component.IsPrintable();
            return $"<{componentType}> name:{name} printable:{printable}";
        }
    }
}
