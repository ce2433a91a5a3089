<%@ Page Language="C#" Inherits="ThemeManager.Default" ApplicationType="ThemeManager" PageType="Default" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <form id="MainForm" runat="server"></form>
</body>
</html>
