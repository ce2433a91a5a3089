<%@ Application Inherits="DataLoad.Global" Language="C#" %>
