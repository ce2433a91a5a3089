<%@ Application Inherits="Insight.Global" Language="C#" %>
