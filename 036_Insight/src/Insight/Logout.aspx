<%@ Page Language="C#" Inherits="Insight.DashboardSystem.LogoutPage" ApplicationType="Admin" PageType="Logout" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <dashboard:LogoutControl ID="logoutControl" runat="server" />
</body>
</html>
