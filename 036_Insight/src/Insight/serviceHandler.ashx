<%@ WebHandler Language="C#" Class="Insight.App_Code.serviceHandler" %>
