<%@ Application Inherits="ThemeManager.Global" Language="C#" %>
