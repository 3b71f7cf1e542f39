/*
 * Command that sets a client control's bind and moniker and, where the control has them, its
 * searchTable and searchProdFam. The constructor resolves the product family and table name from
 * the provider, moniker and bind, and throws ResultException if that lookup fails. Render then
 * emits script that finds the control in the command's view.
 */
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls {
	public class CmdSetBindMoniker : Command {
		#region "Member Variables"
		private string m_Bind;
		private string m_Moniker;
		private string m_Family;
		private string m_TableName;
		private string m_ID;
		#endregion

		#region "Constructors"
		public CmdSetBindMoniker(string id, string bind, string moniker, CDBProvider prov) {
			this.m_ID = id;
			this.m_Bind = bind;
			this.m_Moniker = moniker;

			bool isCodeDefinitionTable = false;
			string providerName;
			// Resolved in the constructor, so a bad bind or moniker fails before rendering; the
			// provider name and code-definition flag are not kept.
			Result _resultMonikerLookup = ServerApplication.GetProductFamilyTableName(prov, this.m_Moniker, this.m_Bind, out providerName, out this.m_Family, out this.m_TableName, out isCodeDefinitionTable);
			if (_resultMonikerLookup.HasFailed) {
				throw new ResultException(string.Format("Unable to set control bind and moniker.  Resulting product family and table name could not be determined for bind {0} and moniker {1}", bind, moniker), _resultMonikerLookup);
			}
		}
		#endregion

		#region Control Overrides 
		protected override void Render(System.Web.UI.HtmlTextWriter writer) {
			// Rendering needs ViewId to locate the control, so a missing one throws.
			if (ViewId == null) {
				throw new ResultException(new Result(ResultEvent.INVALID_ARGUMENT, ResultSeverity.ERROR, string.Format("Unable to set control bind and moniker. Invalid control: '{0}'", m_ID)));
			}
			//Bind and moniker must be set on the control itself
			writer.WriteLine("var bindCont = GetControl(\"{0}\",document,  '{1}');", m_ID, ViewId);
			writer.WriteLine("if( bindCont ){");
			// A null bind or moniker leaves that property and its search counterpart unchanged on
			// the client.
			if (m_Bind != null) {
				writer.WriteLine("bindCont.bind = \"{0}\";", m_Bind);
				writer.WriteLine("if( bindCont.searchTable ) bindCont.searchTable = \"{0}\";", m_TableName);
			}

			if (m_Moniker != null) {
				writer.WriteLine("bindCont.moniker = \"{0}\";", m_Moniker);
				writer.WriteLine("if( bindCont.searchProdFam ) bindCont.searchProdFam = \"{0}\";", m_Family);
			}
			writer.WriteLine("}else{ alert('Unable to set bind and moniker on control " + m_ID + ".  Control was not found.');}");
		}
		#endregion
	}
}
