<%@ Page Language="C#" Inherits="Insight.DashboardSystem.PageBase" ApplicationType="Admin" PageType="Logout" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <dashboard:LogoutControl ID="logoutControl" runat="server" />
</body>
</html>
