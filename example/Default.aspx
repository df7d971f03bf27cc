<%@ Page Language="C#" Inherits="ControlStatePage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>File manager</title></head>
<body>
  <form id="form1" runat="server">
    <p>Signed in as <%= User.Identity.Name %> |
      <a href="UrlEditor.aspx">URL editor</a> | <a href="DataSources.aspx">Data sources</a></p>
    <table>
      <tr>
        <td style="vertical-align: top; width: 25%">
          <fm:FoldersNavigation ID="foldersNavigation" runat="server" />
        </td>
        <td style="vertical-align: top">
          <fm:ManageFiles ID="manageFiles" runat="server" ShowDownloadLink="true" />
        </td>
      </tr>
    </table>
  </form>
</body>
</html>
