/*
 * Base for ways of passing name-value data to another page: callers add pairs with AddData, then a
 * subclass's MakeRequest delivers them. GetAllData renders the pairs as text with password values
 * masked.
 */
using System.Collections.Specialized;
using System.Text;
using System.Web.UI;

namespace Insight.DashboardSystem.RequestTransfer
{
    public abstract class RequestTransferProvider
    {
        protected readonly NameValueCollection _transferData;

        public RequestTransferProvider()
        {
            _transferData = new NameValueCollection();
        }

        public void AddData(string key, string value)
        {        
            // Add keeps earlier values, so a repeated key holds several values.
            _transferData.Add(key, value);
        }

        public string GetAllData()
        {
            var sb = new StringBuilder();
            foreach (var key in _transferData.AllKeys)
            {
                // Example: key "UserPassword" with value "abc" renders as "UserPassword=***;"; the
                // key test ignores case.
                sb.AppendFormat("{0}={1};", key, key.ToUpper().Contains("Password".ToUpper()) ? new string('*', _transferData[key].Length) : _transferData[key]);
            }
            return sb.ToString();
        }

        public abstract void MakeRequest(Page page, string destinationURL);
    }
}
