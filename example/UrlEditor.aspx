<%@ Page Language="C#" Inherits="ControlStatePage" %>
<script runat="server">
    // Does what the host's dialog does with the editor: sets its value, reads it back and shows
    // its ValueChanged events.
    protected void SetValue_Click(object sender, EventArgs e)
    {
        urlEditor.EditValue(valueBox.Text);
    }

    protected void ReadValue_Click(object sender, EventArgs e)
    {
        string value = urlEditor.Value;
        valueLabel.Text = value == null ? "(no file)" : value;
    }

    protected void UrlEditor_ValueChanged(object sender, Telerik.Cms.Web.UI.ValueChangedEventArgs e)
    {
        changedLabel.Text = "ValueChanged: " + e.NewValue;
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>URL editor</title></head>
<body>
  <form id="form1" runat="server">
    <p><asp:TextBox ID="valueBox" runat="server" />
      <asp:Button ID="setValue" runat="server" Text="Set value" OnClick="SetValue_Click" />
      <asp:Button ID="readValue" runat="server" Text="Read value" OnClick="ReadValue_Click" /></p>
    <p>Value: <asp:Label ID="valueLabel" runat="server" /></p>
    <p><asp:Label ID="changedLabel" runat="server" /></p>
    <fm:UrlWebEditor ID="urlEditor" runat="server" OnValueChanged="UrlEditor_ValueChanged" />
  </form>
</body>
</html>
