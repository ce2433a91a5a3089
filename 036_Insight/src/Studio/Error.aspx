<%@ Page Language="C#" Inherits="Insight.DashboardSystem.PageBase" ApplicationType="Studio" PageType="Error" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <dashboard:ErrorControl ID="errorControl" runat="server" />
</body>
</html>
