<%@ Page Language="C#" Inherits="InsightViewer.CustomLogin" %>
<!DOCTYPE html>
<html>
<head runat="server"></head>
<body>
  <form id="LoginForm" runat="server">
    <table>
      <tr><td><input id="_userName" type="text" runat="server" /></td></tr>
      <tr><td><input id="_password" type="password" runat="server" /></td></tr>
      <tr id="_newPswLine" visible="false" runat="server"><td><input id="_newPassword" type="password" runat="server" /></td></tr>
      <tr id="_confNewPswLine" visible="false" runat="server"><td><input id="_confNewPassword" type="password" runat="server" /></td></tr>
      <tr><td><asp:Image ID="_errorImage" Visible="false" runat="server" /><div id="_errorMessage" runat="server"></div></td></tr>
      <tr><td><input id="_LoginBtn" type="submit" value="Log in" runat="server" /></td></tr>
    </table>
  </form>
</body>
</html>
