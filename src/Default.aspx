<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="RRSClientWebApp.Default" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>RRS Client</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="lblAppName" runat="server" /></h1>
        <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
        <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="btnSubmit_Click" />
        <div id="divResult" runat="server"></div>
    </form>
</body>
</html>
