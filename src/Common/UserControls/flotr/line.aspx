<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="line.aspx.cs" Inherits="Common_UserControls_flotr_line" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>line</title>
</head>
<body>
    <form id="form1" runat="server">
    <div id="divContainer" runat="server"></div>
    <%= SetLineScript() %>
    </form>
</body>
</html>
