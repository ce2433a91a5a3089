/*
 * Lists connection presets. Custom is 0, so an unset preset field reads Custom.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    public class PresetConnectionType
    {
        public enum PresetConnections
        {
            Custom = 0,

            Kc102 = 1,

            Kc101 = 2,

            Kc100 = 3,

            Kc90 = 4
        }
    }
}
