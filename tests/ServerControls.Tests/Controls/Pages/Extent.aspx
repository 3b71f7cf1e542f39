<%@ Page Language="C#" %><%= typeof(Welririx.GISLib.MapExtent).Assembly.GetName().Name %>
