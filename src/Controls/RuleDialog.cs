/*
 * Lets a user pick a rule for one property of a web control: the constructor lists the public
 * instance methods of the applet's method-set type in a combo box and preselects the one equal to
 * the incoming rule. Result starts as that incoming rule. Only the OK click replaces it with the
 * selected item, so closing with Cancel returns the rule unchanged.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	public class RuleDialog : System.Windows.Forms.Form
	{
		private System.Web.UI.Control m_Ctrl;
		private string m_Result;
		private System.Windows.Forms.Label lblEvent;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox RuleList;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lblApplet;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		public string Result
		{
			get { return m_Result; }
		}

		public RuleDialog(object ctrl, string prop, string rule)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The cast throws InvalidCastException unless ctrl is a System.Web.UI.Control, and its
			// Page must convert to this Page type for the applet name to be read.
			m_Ctrl = (System.Web.UI.Control)ctrl;
			m_Result = rule;

			string applet = ((Page)m_Ctrl.Page).Applet;

			// Populate the applet and event information
			lblApplet.Text += applet;
			lblEvent.Text += prop;

			// Load up the available rules
			Type methods;
			// If the lookup fails the combo box stays empty, and pressing OK then sets Result to
			// null because nothing is selected.
			Result result = MethodSet.GetMethodSetType(applet, out methods);

			if (result.IsSuccess)
			{
				// Get all the available methods
				MethodInfo[] methodList = methods.GetMethods(BindingFlags.Public | BindingFlags.Instance);

				// Do not populate with these methods
				string disallow = "AddChildApplet|Equals|Execute|GetHashCode|GetType|ToString|InitView|SetChildAppletValue|ToPageWindow|Continue";

				foreach (MethodInfo method in methodList)
				{
					// Property accessors are skipped by their get_ and set_ prefixes. The deny
					// check is a substring search, so any name contained in the string is also
					// dropped, for example "Add" inside "AddChildApplet". Overloads are listed
					// once per overload.
					if (!(method.Name.StartsWith("get_") || method.Name.StartsWith("set_") || (disallow.IndexOf(method.Name) != -1)))
					{
						// Add it to the list
						int index = RuleList.Items.Add(method.Name);

						// Result is already set to what is in the target property
						if (method.Name == rule)
							RuleList.SelectedIndex = index;
					}
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblApplet = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.RuleList = new System.Windows.Forms.ComboBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.lblEvent = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblApplet
			// 
			this.lblApplet.Location = new System.Drawing.Point(8, 8);
			this.lblApplet.Name = "lblApplet";
			this.lblApplet.Size = new System.Drawing.Size(376, 16);
			this.lblApplet.TabIndex = 0;
			this.lblApplet.Text = "Applet: ";
			this.lblApplet.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 21);
			this.label2.TabIndex = 1;
			this.label2.Text = "Rule:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// RuleList
			// 
			this.RuleList.Location = new System.Drawing.Point(48, 56);
			this.RuleList.MaxDropDownItems = 20;
			this.RuleList.Name = "RuleList";
			this.RuleList.Size = new System.Drawing.Size(336, 21);
			this.RuleList.TabIndex = 2;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(304, 90);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "&Cancel";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 90);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "&OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// lblEvent
			// 
			this.lblEvent.Location = new System.Drawing.Point(8, 32);
			this.lblEvent.Name = "lblEvent";
			this.lblEvent.Size = new System.Drawing.Size(376, 16);
			this.lblEvent.TabIndex = 4;
			this.lblEvent.Text = "Event: ";
			// 
			// RuleDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(384, 119);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblEvent,
																		  this.btnCancel,
																		  this.RuleList,
																		  this.label2,
																		  this.lblApplet,
																		  this.btnOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RuleDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Choose Rule";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The dialog result is already set by the button's DialogResult; this only records the
			// choice, which may be null if nothing is selected.
			m_Result = (string)RuleList.SelectedItem;
		}
	}
}
