<%@ Application Codebehind="Global.asax.cs" Inherits="API_PRILAZA.WebApiApplication" Language="C#" %>
