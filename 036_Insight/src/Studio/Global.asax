<%@ Application Inherits="Studio.Global" Language="C#" %>
