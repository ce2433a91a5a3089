using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs
{
    public class JsonTextLocalizationConverter : JsonConverter
    {
    }
}
