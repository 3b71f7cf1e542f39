<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><head><title>Inputs</title></head><body><form id="Form1" runat="server">
<ips:NavigationBar id="NavBar" runat="server"><Items>
<ips:Button id="SaveButton" runat="server" PredefinedType="Save" Hotkey="ctrl+s" HotkeyCategory="Record" HotkeyDescription="Save the record" />
<ips:Button id="ActButton" runat="server" ButtonText="Act" ClickRuleId="OnAct" ServerRuleParameter="p1">
<ContextMenu><ips:MenuCommand DisplayText="Open" ServerRule="OnOpen" /><ips:MenuCommand DisplayText="Administer" ServerRule="OnAdmin" ViewAccessId="1099" /></ContextMenu>
</ips:Button>
<ips:Button id="AdminButton" runat="server" ButtonText="Admin" ViewAccessId="1099" />
</Items></ips:NavigationBar>
<ips:EditBox id="NAME" runat="server" Bind="Record.NAME" LabelText="Name" style="position:absolute;left:10px;top:10px" width="200px" />
<ips:EditBox id="AMOUNT" runat="server" Bind="Record.AMOUNT" FormatType="Decimal" MaxLength="12" />
<ips:EditBox id="PHONE" runat="server" FormatType="Phone" Required="true" MinLength="10" />
<ips:EditBox id="OPENDATE" runat="server" Bind="Record.OPENDATE" FormatType="Date" />
<ips:EditBox id="TYPEPOPUP" runat="server" HasPopupButton="true" Moniker="Welririx.Start.Record" Bind="Record.RECORDTYPE" />
<ips:EditBox id="BADPOPUP" runat="server" HasPopupButton="true" />
<ips:EditBox id="SECRET" runat="server" ViewAccessId="1099" />
<ips:EditBox id="LOCKED" runat="server" EditAccessId="1099" DisabledCanEdit="true" />
<ips:DropDownBox id="RECORDTYPE" runat="server" Bind="Record.RECORDTYPE" LabelText="Type"><Items>
<ips:DropDownItem Text="Permit" Value="1" /><ips:DropDownItem Text="Complaint" Value="2" /></Items></ips:DropDownBox>
<ips:DropDownBox id="AXIS" runat="server" Moniker="Welririx.Core.ConfigurationNew.Derived.Dashboard.ControlConfigElement" ListBindEnum="Chart.XAxisFormat" />
<ips:DropDownBox id="HIDDENTYPE" runat="server" ViewAccessId="1099"><Items><ips:DropDownItem Text="Permit" Value="1" /></Items></ips:DropDownBox>
<ips:CheckBox id="LOADED" runat="server" Bind="Record.IsLoaded" Text="Loaded" />
<ips:CheckBox id="HIDDENCHECK" runat="server" ViewAccessId="1099" />
<ips:RadioButton id="PICK" runat="server" GroupName="g" Text="Pick" />
<ips:RadioButtonArray id="STATUS" runat="server" Bind="Record.STATUS" ColumnCount="2"><Choices>
<ips:RadioChoice DisplayText="Open" Value="Open" /><ips:RadioChoice DisplayText="Closed" Value="Closed" /></Choices></ips:RadioButtonArray>
<ips:Label id="DESCRIPTION" runat="server" Bind="Record.DESCRIPTION" />
<ips:Label id="HIDDENLABEL" runat="server" Bind="Record.DESCRIPTION" ViewAccessId="1099" />
<ips:Label id="MARKUP" runat="server" SetInnerHtml="true" Text="&lt;b&gt;bold&lt;/b&gt;&lt;script&gt;alert(1)&lt;/script&gt;&lt;!-- note --&gt;" />
<ips:TextTemplate id="TEMPLATE" runat="server" Template="{{0} {img:dot.gif} {1} is {5}"><Labels>
<ips:Label id="T0" runat="server" Bind="Record.NAME" /><ips:Label id="T1" runat="server" Bind="Record.STATUS" /></Labels></ips:TextTemplate>
<ips:TextTemplate id="HIDDENTEMPLATE" runat="server" Template="Secret {0}" ViewAccessId="1099"><Labels><ips:Label id="HT0" runat="server" Text="x" /></Labels></ips:TextTemplate>
<ips:TextButton id="LINK" runat="server" ClickRule="OnLink" Text="Link" />
<ips:Header id="HEAD" runat="server" Label="Heading" HeaderSize="Medium" />
<ips:HTMLComments id="COMMENTS" runat="server" Bind="Record.DESCRIPTION" />
<ips:HTMLComments id="NOTES" runat="server" Text="a&lt;!-- hidden --&gt;b" />
<ips:CodingArea id="CODE" runat="server" Bind="Record.NAME" />
<ips:ColorSelector id="COLOR" runat="server" Value="Red" />
<ips:SubProcessBox id="SUB" runat="server" Title="Sub process" OnEditRuleId="OnEdit" Inner="&lt;b&gt;inner&lt;/b&gt;" />
</form></body></html>
