using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using WcfDataService.Code.Security;

namespace WcfDataService.Code
{
    /// <summary>
    /// Turns the key/value pairs a web client posts (Authentication.svc) into login parameters.
    /// </summary>
    public static class ParametersDictionaryParser
    {
        /// <summary>
        /// Every pair becomes a value of its key (a repeated key collects all its values). The
        /// application is the one the web challenge names (WebService) unless an "application"
        /// pair names another one.
        /// </summary>
        public static ParametersDictionary Parse(ICollection<KeyValuePair<string, string>> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            var applicationType = EApplicationType.WebService;
            var values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in parameters)
            {
                if (string.IsNullOrEmpty(pair.Key))
                {
                    continue;
                }
                EApplicationType named;
                if (string.Equals(pair.Key, AuthorizationHeader.Fields.Application, StringComparison.OrdinalIgnoreCase)
                    && Enum.TryParse(pair.Value, true, out named))
                {
                    applicationType = named;
                }
                List<string> keyValues;
                if (!values.TryGetValue(pair.Key, out keyValues))
                {
                    values[pair.Key] = keyValues = new List<string>();
                }
                keyValues.Add(pair.Value);
            }
            return new ParametersDictionary(applicationType, applicationType.ToString(), values);
        }
    }
}
