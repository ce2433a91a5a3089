<%@ WebHandler Language="C#" Class="Insight.FontDataHandler" %>
