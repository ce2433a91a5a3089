using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WcfDataService
{
    /// <summary>
    /// The login parameters of the mobile app (HtmlDataService.Login), one pair each.
    /// </summary>
    [DataContract]
    public class LoginParameter
    {
        private List<MobilePair> _parameters = new List<MobilePair>();

        [DataMember]
        public List<MobilePair> Parameters
        {
            get { return _parameters; }
            set { _parameters = value ?? new List<MobilePair>(); }
        }
    }
}
