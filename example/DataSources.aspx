<%@ Page Language="C#" Inherits="ControlStatePage" %>
<script runat="server">
    // The folder listed is ?folder=<path under the site>, the site's root by default.
    protected void Page_Init(object sender, EventArgs e)
    {
        files.FullName = Server.MapPath("~/" + (Request.QueryString["folder"] ?? string.Empty));
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Data sources</title></head>
<body>
  <form id="form1" runat="server">
    <fm:FileSystemDataSource ID="files" runat="server" />
    <asp:GridView ID="filesView" runat="server" DataSourceID="files" AllowSorting="true" AutoGenerateColumns="false">
      <Columns>
        <asp:BoundField DataField="Name" HeaderText="Name" SortExpression="Name" />
        <asp:BoundField DataField="Size" HeaderText="Size (KB)" SortExpression="Size" />
        <asp:BoundField DataField="Type" HeaderText="Type" SortExpression="Type" />
        <asp:BoundField DataField="Extension" HeaderText="Extension" SortExpression="Extension" />
        <asp:BoundField DataField="DateModified" HeaderText="Date modified" SortExpression="DateModified" />
        <asp:BoundField DataField="VirtualPath" HeaderText="Virtual path" />
      </Columns>
    </asp:GridView>
    <fm:FileSystemHierarchicalDataSource ID="tree" runat="server" />
    <asp:TreeView ID="treeView" runat="server" DataSourceID="tree" ExpandDepth="1" />
  </form>
</body>
</html>
