<%@ Page Language="C#" Inherits="Cybevex.Example.DownloadPage" %>
<!DOCTYPE html>
<html>
<head>
    <title>Your documents</title>
</head>
<body>
    <form id="Form" runat="server">
        <table>
            <asp:PlaceHolder ID="Actions" runat="server" />
        </table>
        <asp:Literal ID="Report" runat="server" />
    </form>
</body>
</html>
