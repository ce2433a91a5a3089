<%@ Page Language="C#" Inherits="Insight.DashboardSystem.LoginPage" ApplicationType="Admin" PageType="Login" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <dashboard:LoginControl ID="loginControl" runat="server" />
</body>
</html>
