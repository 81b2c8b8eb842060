<%@ WebService Language="C#" Class="Sitecore.Modules.Staging.StagingWebService, Sitecore.Modules.Staging" %>
