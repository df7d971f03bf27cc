<%@ Page Language="C#" Inherits="ControlStatePage" %>
<script runat="server">
    protected void SignIn_Click(object sender, EventArgs e)
    {
        if (FormsAuthentication.Authenticate(userName.Text, password.Text))
            FormsAuthentication.RedirectFromLoginPage(userName.Text, false);
        else
            failure.Text = "Wrong user name or password.";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sign in</title></head>
<body>
  <form id="form1" runat="server">
    <p>User name: <asp:TextBox ID="userName" runat="server" /></p>
    <p>Password: <asp:TextBox ID="password" runat="server" TextMode="Password" /></p>
    <asp:Button ID="signIn" runat="server" Text="Sign in" OnClick="SignIn_Click" />
    <asp:Label ID="failure" runat="server" />
  </form>
</body>
</html>
