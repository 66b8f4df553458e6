<%@ Application Inherits="Host.HostApplication" Language="C#" %>
