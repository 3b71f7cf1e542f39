<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e) { General.LoadContent("Tab.ascx"); }
</script>
<html><head><title>Layout</title></head><body><form id="Form1" runat="server">
<ips:GroupArea id="AREA" runat="server" Title="Area" LayoutStyle="Table" AlignEditBoxSizes="true" style="position:absolute;left:0px;top:0px" width="400px">
<ips:EditBox id="A1" runat="server" LabelOffset="50px" style="left:10px;top:10px" width="150px" />
<ips:EditBox id="A2" runat="server" LabelOffset="80px" style="left:200px;top:15px" width="150px" />
<ips:EditBox id="A3" runat="server" LabelOffset="60px" style="left:12px;top:60px" width="200px" />
<ips:EditBox id="A4" runat="server" style="left:30px;top:35px" />
</ips:GroupArea>
<ips:ColorGroupArea id="COLORAREA" runat="server" Title="Colors" LayoutStyle="Table">
<ips:Label id="C1" runat="server" Text="one" style="left:0px;top:0px" />
</ips:ColorGroupArea>
<ips:GroupBox id="READONLY" runat="server" GroupBoxTitle="Read only" WriteAccessID="1099">
<ips:EditBox id="R1" runat="server" Bind="Record.NAME" />
</ips:GroupBox>
<ips:GroupBox id="HIDDEN" runat="server" GroupBoxTitle="Hidden" ReadAccessID="1099">
<ips:EditBox id="H1" runat="server" Bind="Record.NAME" />
</ips:GroupBox>
<ips:Splitter id="SPLIT" runat="server" WriteAccessID="1099" style="position:absolute;left:0px;top:300px">
<ips:GroupBox id="RIGHTSIDE" runat="server" GroupBoxTitle="Right" style="left:200px"><ips:EditBox id="S2" runat="server" /></ips:GroupBox>
<ips:GroupBox id="LEFTSIDE" runat="server" GroupBoxTitle="Left" style="left:0px"><ips:CheckBox id="S1" runat="server" /></ips:GroupBox>
</ips:Splitter>
<ips:TabPane id="TABS" runat="server"><Pages>
<ips:TabPage id="General" runat="server" Title="General" />
<ips:TabPage id="Admin" runat="server" Title="Admin" AccessID="1099" />
<ips:TabPage id="Notes" runat="server" Title="Notes" />
</Pages></ips:TabPane>
<ips:TabPane id="ORDERED" runat="server"><Pages>
<ips:TabPage id="First" runat="server" Title="First" />
<ips:TabPage id="Second" runat="server" Title="Second" />
<ips:TabPage id="Third" runat="server" Title="Third" />
</Pages></ips:TabPane>
<ips:UserControlContainer id="NOTE" runat="server" Bind="Record.RECORDKEY" AppletMoniker="ServerControls.Tests.Controls.NoteApplet" />
<ips:SearchGridLayout id="SEARCH" runat="server"><ips:EditBox id="Q1" runat="server" /></ips:SearchGridLayout>
<ips:ipsTilePanel id="TILES" runat="server"><ips:ipsTilePanelItem id="TILE1" runat="server" Title="Tile"><ips:Label id="TL" runat="server" Text="tile" /></ips:ipsTilePanelItem></ips:ipsTilePanel>
</form></body></html>
