// Stand-in for MasterDevs.ChromeDevTools.Protocol.Chrome.DOM.GetDocumentCommand (DevTools
// DOM.getDocument): the root node of the loaded page.
namespace MasterDevs.ChromeDevTools.Protocol.Chrome.DOM
{
    [Command("DOM.getDocument")]
    [SupportedBy("Chrome")]
    public class GetDocumentCommand : ICommand<GetDocumentCommandResponse>
    {
        public long? Depth { get; set; }
    }

    public class GetDocumentCommandResponse
    {
        public Node Root { get; set; }
    }

    public class Node
    {
        public long NodeId { get; set; }

        public string NodeName { get; set; }

        public string DocumentURL { get; set; }

        public long? ChildNodeCount { get; set; }
    }
}
