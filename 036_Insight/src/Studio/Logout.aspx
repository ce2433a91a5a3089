<%@ Page Language="C#" Inherits="Insight.DashboardSystem.PageBase" ApplicationType="Studio" PageType="Logout" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <dashboard:LogoutControl ID="logoutControl" runat="server" />
</body>
</html>
