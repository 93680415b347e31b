<%@ Page Language="C#" Inherits="GenericRoutines_Import_GenericImport" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dx" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxUploadControl" TagPrefix="dx" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dx" %>
<!DOCTYPE html>
<html>
<head>
<title>Generic Import</title>
<script>
function Page_Load() {
    if (CbpButtons.cpClientMsg) alert(CbpButtons.cpClientMsg);
}

function BtnImport_Click() {
    var file = document.getElementById("FileUploader").value.split("\\").pop();
    CbpButtons.PerformCallback("Import~" + CmbFileType.GetValue() + "~" + CmbName.GetValue() + "~" + file);
}
</script>
</head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
<p>File Type <dx:ASPxComboBox ID="CmbFileType" runat="server" ClientSideEvents-SelectedIndexChanged="function(s) { CmbName.PerformCallback('BindName~' + s.GetValue()); }" /></p>
<p>Name <dx:ASPxComboBox ID="CmbName" runat="server" OnCallback="CmbName_Callback" ClientSideEvents-SelectedIndexChanged="function() { CbpSheetName.PerformCallback(''); }" /></p>
<p>File <dx:ASPxUploadControl ID="FileUploader" runat="server" /></p>
<p><dx:ASPxCallbackPanel ID="CbpSheetName" runat="server" OnCallback="CbpSheetName_Callback">Sheet Name <dx:ASPxTextBox ID="TxtSheetName" runat="server" /></dx:ASPxCallbackPanel></p>
<dx:ASPxCallbackPanel ID="CbpButtons" runat="server" OnCallback="CbpButtons_Callback" ClientSideEvents-EndCallback="function(s) { Page_Load(); if (s.cpCommand == 'Import') btnExcelImport.click(); }">
<dx:ASPxButton ID="BtnImport" runat="server" Text="Import" ClientSideEvents-Click="BtnImport_Click" />
</dx:ASPxCallbackPanel>
<asp:Button ID="btnExcelImport" runat="server" OnClick="btnImportExcel_Click" style="display:none" />
</form>
</body>
</html>
