/*
 * Extends the DevTools Page.captureScreenshot command with a Clip rectangle (X, Y, Width, Height
 * and Scale), so a screenshot can be limited to one region of the page.
 */
using MasterDevs.ChromeDevTools;
using MasterDevs.ChromeDevTools.Protocol.Chrome.DOM;
using MasterDevs.ChromeDevTools.Protocol.Chrome.Page;

namespace IxbeDor.Insight.DataFileProcessor.Service
{
	[CommandAttribute("Page.captureScreenshot")]
	[SupportedBy("Chrome")]
	public class CaptureScreenshotExtendedCommand: CaptureScreenshotCommand
	{
		public  Viewport Clip { get; set; }
	}

	public class Viewport
	{
		public  long X { get; set; }
		public  long Y { get; set; }
		public  long Width { get; set; }
		public  long Height { get; set; }
		public  double Scale { get; set; }
	}

	
}
