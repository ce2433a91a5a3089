/*
 * Style carrying a single color string, serialized for JSON through JsonColorConverter. It reports
 * no need to colorize, so a pass that checks NeedColorize skips it, and Colorize does nothing.
 */
using System.CodeDom;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.TypeUtils;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Windows.Media;
using log4net;
using log4net.Layout;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
	[DataContract]
	public class ColorStyle : BaseStyle
	{
		[DataMember]
		[JsonConverter(typeof(JsonColorConverter))]
		public string Color
		{
			get;
			set;
		}

		protected override bool NeedColorize()
		{
			return false;
		}

		protected override void Colorize(IColorizer colorizer)
		{
		}
	}
}
