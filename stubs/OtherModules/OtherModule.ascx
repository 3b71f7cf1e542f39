<%-- Stand-in: the view of the other modules' contained applets (stubs/OtherModules), loaded into their container. --%>
<%@ Control Language="C#" %>
