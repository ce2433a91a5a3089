<%@ Page Language="C#" Inherits="Studio.Default" ApplicationType="Studio" PageType="Default" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <form id="MainForm" runat="server"></form>
</body>
</html>
