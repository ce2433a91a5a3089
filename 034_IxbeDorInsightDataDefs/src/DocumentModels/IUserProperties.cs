/*
 * Exposes a user's properties as a login data map that can be read and replaced.
 */
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public interface IUserProperties
    {
        LoginDataMap UserProperties { get; set; }
    }
}
