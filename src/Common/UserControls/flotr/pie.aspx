<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="pie.aspx.cs" Inherits="Common_UserControls_flotr_pie" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>pie</title>
</head>
<body>
    <form id="form1" runat="server">
    <div id="divContainer" runat="server"></div>
    <script type="text/javascript">
        $(document).ready(function () {
            $.jqplot('<%= divContainer.ClientID %>', [[<%= SetValue() %>]], {
                seriesDefaults: { renderer: $.jqplot.PieRenderer, rendererOptions: { showDataLabels: true } },
                legend: { show: true, location: 'e' }
            });
        });
    </script>
    </form>
</body>
</html>
