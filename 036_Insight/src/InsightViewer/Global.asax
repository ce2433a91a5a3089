<%@ Application Inherits="InsightViewer.Global" Language="C#" %>
