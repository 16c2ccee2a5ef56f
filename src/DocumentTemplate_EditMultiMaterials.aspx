<%@ Page Language="C#" AutoEventWireup="true" CodeFile="DocumentTemplate_EditMultiMaterials.aspx.cs" Inherits="Inventory_DocumentTemplate_EditMultiMaterials" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Document Template</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:PlaceHolder ID="phHeaders" runat="server" Visible="false">
            <asp:Label ID="lh1" runat="server" /><asp:Label ID="lh2" runat="server" /><asp:Label ID="lh3" runat="server" /><asp:Label ID="lh4" runat="server" />
            <asp:Label ID="lh5" runat="server" /><asp:Label ID="lh6" runat="server" Text="VAT" /><asp:Label ID="lh7" runat="server" />
        </asp:PlaceHolder>
        <asp:Label ID="msgResponse" runat="server" ForeColor="Red" />
        <div id="responseText" runat="server"></div>
        <asp:HiddenField ID="hdfDocumentID" runat="server" />
        <asp:HiddenField ID="hdfDocumentShopID" runat="server" />
        <asp:HiddenField ID="hdfTotalrecord" runat="server" />
        <input type="submit" id="btnDoload" runat="server" value="Load" onserverclick="btnDoload_ServerClick" />
        <input type="submit" id="btnCancel" runat="server" value="Cancel" onserverclick="btnCancel_ServerClick" />
        <input type="button" id="btnClose" runat="server" value="Close" onclick="window.close();" />
    </form>
</body>
</html>
