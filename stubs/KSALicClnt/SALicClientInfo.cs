using System;
using System.Collections.Generic;

// Stand-in for Galtarix.SAL.Client.SALicClientInfo of the licence-server client library: one
// licence entry a server reports (station, volume or system licence). The stand-in never reads
// one from a server, since its connection always refuses.
namespace Galtarix.SAL.Client
{
    public class SALicClientInfo
    {
        public enum LicensePeriods
        {
            None = -1,
            Day = 0,
            Week = 1,
            Month = 2,
            Year = 3
        }

        public enum LicenseKinds
        {
            Station = 0,
            Volume = 1,
            System = 2
        }

        public SALicClientInfo()
        {
            PeriodicVolumeTime = LicensePeriods.None;
            ExpirableVolumes = new List<SALicClientExpirableVolume>();
            ReserveFeatures = new List<SALicClientReserveFeature>();
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public LicenseKinds Kind { get; set; }

        public LicensePeriods PeriodicVolumeTime { get; set; }

        public DateTime PeriodStart { get; set; }

        public long PeriodicVolumeMax { get; set; }

        public long PeriodicVolumeCurrent { get; set; }

        public long AbsoluteVolumeMax { get; set; }

        public long NonExpirableAbsoluteVolumeMax { get; set; }

        public long NonExpirableAbsoluteVolumeCurrent { get; set; }

        public List<SALicClientExpirableVolume> ExpirableVolumes { get; private set; }

        public long FeatureCountMax { get; set; }

        public long FeatureCountCurrent { get; set; }

        public List<SALicClientReserveFeature> ReserveFeatures { get; private set; }

        public bool IsVolumeLicense()
        {
            return Kind == LicenseKinds.Volume;
        }

        public bool IsSystemLicense()
        {
            return Kind == LicenseKinds.System;
        }
    }
}
