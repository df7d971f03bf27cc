<%@ Control Language="C#" %>
<%-- The files grid of the example provider: the default grid's columns plus a DownloadLink column. --%>
<telerik:RadGrid ID="fileGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true"
    AllowMultiRowSelection="true" ShowHeader="false" CellPadding="3"
    ClientSettings-Selecting-AllowRowSelect="true"
    ClientSettings-ClientEvents-OnRowContextMenu="OnFilesListContextClick"
    ClientSettings-ClientEvents-OnRowCreated="OnFilesListRowCreated">
  <MasterTableView EditMode="EditForms">
    <Columns>
      <telerik:GridBoundColumn DataField="Extension" UniqueName="Icon" ReadOnly="true" />
      <telerik:GridBoundColumn DataField="Name" UniqueName="Name" HeaderText="Name" />
      <telerik:GridBoundColumn DataField="Size" UniqueName="Size" HeaderText="Size" ReadOnly="true" />
      <telerik:GridBoundColumn DataField="Extension" UniqueName="Extension" HeaderText="Type" ReadOnly="true" />
      <telerik:GridBoundColumn DataField="DateModified" UniqueName="DateModified" HeaderText="Date Modified"
          DataFormatString="{0:ddd, dd MMM yyyy HH:mm}" ReadOnly="true" />
      <telerik:GridHyperLinkColumn UniqueName="DownloadLink" Text="Download" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid>
<telerik:RadContextMenu ID="gridContextMenu" runat="server" />
