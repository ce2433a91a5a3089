<%@ Page Language="C#" Inherits="InsightViewer.Login" ApplicationType="Viewer" PageType="Login" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <dashboard:DashboardLoginControl ID="loginControl" runat="server" />
</body>
</html>
