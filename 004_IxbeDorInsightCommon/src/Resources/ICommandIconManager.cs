/*
 * Loads images and icons by name, with one overload that takes the extension separately.
 */
namespace IxbeDor.Insight.Common.Resources
{
    public interface ICommandIconManager
    {
        System.Drawing.Image GetImage(string imageName, string imageExtention);
        System.Drawing.Image GetImage(string iconName);
        System.Drawing.Icon GetIcon(string iconName);
    }
}
