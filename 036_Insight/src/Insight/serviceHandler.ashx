<%@ WebHandler Language="C#" Class="Insight.serviceHandler" %>
