<%@ Page Language="C#" Inherits="Insight.Admin.Default" ApplicationType="Admin" PageType="Default" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <form id="MainForm" runat="server"></form>
</body>
</html>
