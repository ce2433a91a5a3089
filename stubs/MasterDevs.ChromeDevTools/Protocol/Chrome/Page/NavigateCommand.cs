// Stand-in for MasterDevs.ChromeDevTools.Protocol.Chrome.Page.NavigateCommand (DevTools
// Page.navigate) and its response.
namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Page
{
    [Command("Page.navigate")]
    [SupportedBy("Chrome")]
    public class NavigateCommand : ICommand<NavigateCommandResponse>
    {
        public string Url { get; set; }
    }

    public class NavigateCommandResponse
    {
        public string FrameId { get; set; }

        public string ErrorText { get; set; }
    }
}
