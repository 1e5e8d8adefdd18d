<%@ Application Codebehind="Global.asax.cs" Inherits="RRSClientWebApp.Global" Language="C#" %>
