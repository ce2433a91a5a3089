<%@ Application Inherits="PADService.Global" Language="C#" %>
