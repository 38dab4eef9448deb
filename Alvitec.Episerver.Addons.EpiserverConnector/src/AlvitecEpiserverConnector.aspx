<%@ Page Language="C#" AutoEventWireup="true" Inherits="Alvitec.Episerver.Addons.EpiserverConnector.Plugins.AlvitecEpiserverConnector" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Alvitec Episerver Connector</title>
</head>
<body>
    <form runat="server">
        <h1>Alvitec Episerver Connector</h1>
        <p>The migration client connects to: <asp:HyperLink ID="LinkUrl" runat="server" /></p>
    </form>
</body>
</html>
