// Stand-in for MasterDevs.ChromeDevTools.Protocol.Chrome.Page.CaptureScreenshotCommandResponse:
// the image, base64-encoded.
namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Page
{
    public class CaptureScreenshotCommandResponse
    {
        public string Data { get; set; }
    }
}
