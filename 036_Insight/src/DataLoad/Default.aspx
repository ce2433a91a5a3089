<%@ Page Language="C#" Inherits="DataLoad.Default" ApplicationType="DataLoadManager" PageType="Default" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <form id="MainForm" runat="server"></form>
</body>
</html>
