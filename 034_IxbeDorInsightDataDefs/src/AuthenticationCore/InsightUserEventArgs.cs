using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Tells which user an event (such as a login) is about; the user may be null when unknown.
    /// </summary>
    public class InsightUserEventArgs : EventArgs
    {
        public InsightUserEventArgs(InsightUser user)
        {
            User = user;
        }

        public InsightUser User { get; private set; }
    }
}
