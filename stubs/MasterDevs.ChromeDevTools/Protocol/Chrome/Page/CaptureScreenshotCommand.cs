// Stand-in for MasterDevs.ChromeDevTools.Protocol.Chrome.Page.CaptureScreenshotCommand
// (DevTools Page.captureScreenshot).
namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Page
{
    [Command("Page.captureScreenshot")]
    [SupportedBy("Chrome")]
    public class CaptureScreenshotCommand : ICommand<CaptureScreenshotCommandResponse>
    {
        /// <summary>"png" (default) or "jpeg".</summary>
        public string Format { get; set; }

        public long? Quality { get; set; }

        public bool? FromSurface { get; set; }
    }
}
