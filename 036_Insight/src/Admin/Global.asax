<%@ Application Inherits="Admin.Global" Language="C#" %>
