<%@ Application Codebehind="Global.asax.cs" Inherits="APIDelivery.WebApiApplication" Language="C#" %>
