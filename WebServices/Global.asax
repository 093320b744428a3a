<%@ Application Language="C#" Inherits="BeldeLor.VisualizationServices.WebServices.Global" %>
