<%@ WebService Language="C#" Class="BeldeLor.VisualizationServices.WebServices.HangingProtocol" %>
