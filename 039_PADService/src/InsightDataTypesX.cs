/*
 * Plain data holders for license records: a shared base with identity fields and a received date,
 * extended by station availability counts, volume quotas with dates, and volume usage statistics.
 */
using System;

namespace PADService
{
	public class BaseLicense
	{
		public int ID;
		public string LicenseName;
		public string SerialNumber;
		public string ServerName;
		public DateTime ReceivedDate;

		string _key;
		/// <summary>
		/// Built on first read and cached, so later changes to ServerName, SerialNumber or
		/// LicenseName leave it unchanged.
		/// </summary>
		internal string Key
		{
			get
			{
				if(_key == null)
					_key = string.Format("{0}_{1}_{2}", ServerName, SerialNumber, LicenseName);
				return _key;
			}
		}
	}

	public class StationLicense : BaseLicense
	{
		public long Available;
		public long Maximum;
	}

	public class VolumeLicense : BaseLicense
	{
		public long Remaining;
		public long FullCount;
		public DateTime ExpirationDate;
		public DateTime RenewalDate;
		public int LicensePeriods;
		public int VolumeLicenseType;
	}

	public class VolumeLicenseStatistic : BaseLicense
	{
		public long Remaining;
		public long MaxAvailable;
		public long CombinedUsage;
		public long Adjusment;
	}

}
