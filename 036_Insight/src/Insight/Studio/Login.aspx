<%@ Page Language="C#" Inherits="Insight.Studio.Login" ApplicationType="Studio" PageType="Login" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <dashboard:DashboardLoginControl ID="loginControl" runat="server" />
</body>
</html>
