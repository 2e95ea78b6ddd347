<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title><%: ViewBag.Title %></title></head>
<body><h1><%: ViewBag.Title %></h1></body>
</html>
