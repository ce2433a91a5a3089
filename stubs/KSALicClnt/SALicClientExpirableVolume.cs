using System;

// Stand-in for Galtarix.SAL.Client.SALicClientExpirableVolume of the licence-server client
// library: one expiring volume store of a volume licence.
namespace Galtarix.SAL.Client
{
    public class SALicClientExpirableVolume
    {
        public long VolumeMax { get; set; }

        public long VolumeCurrent { get; set; }

        public DateTime Expires { get; set; }
    }
}
