<%@ Page Language="C#" Inherits="InsightViewer.Default" ApplicationType="Viewer" PageType="Default" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <form id="MainForm" runat="server"></form>
</body>
</html>
