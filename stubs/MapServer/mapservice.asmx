<%-- Stand-in for the outside GIS map server that the SOAP client Welririx.GIS.MapServices.MapService calls (see MapService.asmx.cs). --%>
<%@ WebService Language="C#" Class="Welririx.Stubs.MapServer.MapService, MapServer" %>
