<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head>
<title>Choices</title>
</head>
<body>
<form id="ChoiceForm" runat="server">
</form>
</body>
</html>
