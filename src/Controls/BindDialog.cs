/*
 * A modal Windows Forms dialog for choosing a dotted member path on a component type to bind a web
 * control to. The constructor seeds the combo box and tree from the root type and expands the tree
 * to the existing bind path. The tree is filled by reflection, and each child level loads only
 * when its node is first expanded. On OK the selected member's type is checked against the
 * BindType, then the node path is joined with the component prefix into Result and the dialog
 * closes with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Web.UI;
using System.Windows.Forms;

using Welririx.Core;
using Welririx.Core.Business;



namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for BindDialog.
	/// </summary>
	public class BindDialog : Form
	{
		/// <summary>
		/// Sets which selected member types OK accepts: Primitive needs a simple value type,
		/// Collection needs a type assignable to IComponentCollection.
		/// </summary>
		public enum BindType { Primitive, Collection }

		private System.Web.UI.Control		m_Ctrl;
		private ImageList imageList1;
		/// <summary>
		/// Holds the bind path passed in until OK replaces it with the newly composed path, so
		/// after Cancel Result still equals the value given to the constructor.
		/// </summary>
		private string		m_Result;
		private BindType	m_BindType;
		private Type		m_Root;

		private System.Windows.Forms.Label lblApplet;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label2;
		private ComboBox CompList;
		private TreeView Properties;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public string Result { get { return m_Result; }	}

		/// <summary>
		/// ctrl must be a System.Web.UI.Control whose Page supplies the Applet text shown in the
		/// label, or the cast throws. With a null root the tree starts empty and no path is
		/// selected.
		/// </summary>
		public BindDialog(object ctrl, BindType type, Type root, string bind)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_Ctrl = (System.Web.UI.Control)ctrl;
			m_Result = bind;
			m_BindType = type;
			m_Root = root;

			// Applet Tag
			string applet = ((Page)m_Ctrl.Page).Applet;
			string RootType = null;

			lblApplet.Text += applet;

			// Initial Population of Properties
			if (root != null)
			{
				CompList.Items.Add(root.FullName);
				CompList.SelectedIndex = 0;
				FillNode(Properties.Nodes, root);

				// If this is an interface dig down into there too
				if(root.IsInterface)
				{
					// GetProperties and GetMethods on an interface leave out members of the
					// interfaces it extends, so each base interface's members are added at the
					// same level.
					foreach(Type t in root.GetInterfaces())
						FillNode(Properties.Nodes, t);
				}

				// Expand the tree to the currently selected node
				if(bind != null && bind.Length > 0)
					SelectTreePath(bind);
			}

			// The handler is subscribed only after the initial fill, so SelectTreePath calls it
			// directly to load children while the constructor runs.
			Properties.BeforeExpand +=new TreeViewCancelEventHandler(OnPropTreeExpand);

			if (RootType != null)
			{
				for (int i=0; i < CompList.Items.Count; i++)
				{
					if ((string)CompList.Items[i] == RootType)
					{
						CompList.SelectedIndex = i;
						// Get rid of the component type from the beginning ex. 'SI.dparcel.SI_PARCEL'
						SelectTreePath(bind.Substring(bind.IndexOf('.')+1));
						return;
					}
				}
			}
		}

		protected TreeNode FindNode(TreeNodeCollection tnc, string id)
		{
			TreeNode r = null;
			foreach(TreeNode tn in tnc)
			{
				if (tn.Text == id)
				{
					r = tn;
					break;
				}
			}
			return r;
		}



		/// <summary>
		/// Walks a dotted path such as Customer.Address.City: each segment before a dot is looked
		/// up under the previous node and expanded so its placeholder turns into real children,
		/// then the last segment is looked up without expanding and becomes the selected node.
		/// </summary>
		protected void SelectTreePath(string path)
		{
			TreeNode tn = null;
			int pos = path.IndexOf('.');
			int start = 0;

			while (pos > -1)
			{
				string nodePath = path.Substring(start, pos-start);
				if (tn == null)
					tn = FindNode(Properties.Nodes, nodePath);
				else
					tn = FindNode(tn.Nodes, nodePath);
				OnPropTreeExpand(tn, new TreeViewCancelEventArgs(tn, false, TreeViewAction.Expand));
				start = (pos + 1);
				pos = path.IndexOf('.', start);
			}

			if (tn == null)
				tn = FindNode(Properties.Nodes, path.Substring(start));
			else
				tn = FindNode(tn.Nodes, path.Substring(start));

			tn.EnsureVisible();
			Properties.SelectedNode = tn;
		}



		/// <summary>
		/// Adds one node per public property and per parameterless public method of type, skipping
		/// any whose name occurs anywhere in the pipe-separated lists. The icon index shows the
		/// value kind: 0 string, 1 numeric, 2 DateTime, 3 bool, 5 component collection, and other
		/// types keep the tree default of 4. Nodes that may have members get a single EMPTY child
		/// so the tree draws an expand button.
		/// </summary>
		protected void FillNode(TreeNodeCollection tnc, Type type)
		{
			PropertyInfo[] props = type.GetProperties();
			foreach(PropertyInfo prop in props)
			{
				if ("TableName|SystemLicense|SystemFlags|MonikerName|ModuleName|AssemblyName|ClassName|ComponentName|IsLoaded|IsDirty|AutoLoad|Children|PrimaryTableName|Row|IsCheckedOut|PrimaryKey".IndexOf(prop.Name) == -1)
				{
					TreeNode tn = new TreeNode(prop.Name);
					tn.Tag = prop;

					if (prop.PropertyType == typeof(string))
					{
						tn.ImageIndex = 0;
						tn.SelectedImageIndex = 0;
					}
					else if(prop.PropertyType == typeof(DateTime))
					{
						tn.ImageIndex = 2;
						tn.SelectedImageIndex = 2;
					}
					else if(prop.PropertyType == typeof(bool))
					{
						tn.ImageIndex = 3;
						tn.SelectedImageIndex = 3;
					}
					else if(prop.PropertyType == typeof(int) || prop.PropertyType == typeof(short) || prop.PropertyType == typeof(decimal) || prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
					{
						tn.ImageIndex = 1;
						tn.SelectedImageIndex = 1;
					}
					else if(typeof(IComponentCollection).IsAssignableFrom(prop.PropertyType))
					{
						tn.ImageIndex = 5;
						tn.SelectedImageIndex = 5;
						tn.Nodes.Add(new TreeNode("EMPTY")); // Gets replaced
					}
					else
					{
						tn.Nodes.Add(new TreeNode("EMPTY")); // Gets replaced
					}
					tnc.Add(tn);
				}
			}

			MethodInfo[] methods = type.GetMethods();
			foreach(MethodInfo method in methods)
			{
				if(method.GetParameters().Length == 0 && "|Add|BeginTransaction|CheckAllRequired|CheckBeforeAdd|CheckBeforeUpdate|CheckChildrenInDatabase|CheckIn|CheckInDatabase|CheckOut|CheckRequiredIDs|Clear|ClearComponentData|CommitTransaction|Delete||GetIDValues|GetKeyParameters|GetProvider|InitComponent|Inquire|Load|LoadByID|LoadByKey|RollBackTransaction|UndoCheckOut|Update|".IndexOf(method.Name) == -1)
				{
					TreeNode tn = new TreeNode(method.Name);
					tn.Tag = method;

					if (method.ReturnType == typeof(string))
					{
						tn.ImageIndex = 0;
						tn.SelectedImageIndex = 0;
					}
					else if(method.ReturnType == typeof(DateTime))
					{
						tn.ImageIndex = 2;
						tn.SelectedImageIndex = 2;
					}
					else if(method.ReturnType == typeof(bool))
					{
						tn.ImageIndex = 3;
						tn.SelectedImageIndex = 3;
					}
					else if(method.ReturnType == typeof(int) || method.ReturnType == typeof(short) || method.ReturnType == typeof(decimal) || method.ReturnType == typeof(float) || method.ReturnType == typeof(double))
					{
						tn.ImageIndex = 1;
						tn.SelectedImageIndex = 1;
					}
					else if(typeof(IComponentCollection).IsAssignableFrom(method.ReturnType))
					{
						tn.ImageIndex = 5;
						tn.SelectedImageIndex = 5;
						tn.Nodes.Add(new TreeNode("EMPTY")); // Gets replaced
					}
					else
					{
						tn.Nodes.Add(new TreeNode("EMPTY")); // Gets replaced
					}
					tnc.Add(tn);
				}
			}
		}



		/// <summary>
		/// Expects combo text of the form Name (ComponentType): the text between the parentheses is
		/// resolved through ServerApplication.GetType, and on success that type's members fill the
		/// cleared tree.
		/// </summary>
		protected void OnCompListChange(object sender, EventArgs ea)
		{
			// Clear Nodes
			Properties.Nodes.Clear();

			String sType = CompList.Text;
			if (sType != null && sType.Length > 0)
			{
				// Get the Component Type only
				int cutpos = sType.IndexOf('(');
				if (cutpos > -1)
				{
					sType.Substring(0, cutpos-1);
					string compName = sType.Substring(cutpos+1, sType.Length-cutpos-2);

					Type compType;
					Result r = ServerApplication.GetType(compName, out compType);
					if (r.IsSuccess)
					{
						FillNode(Properties.Nodes, compType);
					}
				}
			}
		}



		protected void OnPropTreeExpand(object sender, TreeViewCancelEventArgs tvea)
		{
			// Only a node still holding its EMPTY placeholder is filled, so later expansions reuse
			// the loaded children. The type to reflect over is read from Tag, either the property
			// type or the method's return type.
			if (tvea.Node.FirstNode.Text == "EMPTY")
			{
				Type type=null;
				if (tvea.Node.Tag is PropertyInfo)
					type = ((PropertyInfo)tvea.Node.Tag).PropertyType;
				else if (tvea.Node.Tag is MethodInfo)
					type = ((MethodInfo)tvea.Node.Tag).ReturnType;

				tvea.Node.Nodes.Clear();
				FillNode(tvea.Node.Nodes, type);

				// If this is an interface dig down into there too
				if(type.IsInterface)
				{
					foreach(Type t in type.GetInterfaces())
						FillNode(tvea.Node.Nodes, t);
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
				if(components != null)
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BindDialog));
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblApplet = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.CompList = new System.Windows.Forms.ComboBox();
			this.Properties = new System.Windows.Forms.TreeView();
			this.label3 = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.Location = new System.Drawing.Point(250, 248);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "&OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(330, 248);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "&Cancel";
			// 
			// lblApplet
			// 
			this.lblApplet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblApplet.Location = new System.Drawing.Point(8, 8);
			this.lblApplet.Name = "lblApplet";
			this.lblApplet.Size = new System.Drawing.Size(394, 16);
			this.lblApplet.TabIndex = 3;
			this.lblApplet.Text = "Applet: ";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 21);
			this.label2.TabIndex = 4;
			this.label2.Text = "Component ID:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// CompList
			// 
			this.CompList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.CompList.Location = new System.Drawing.Point(88, 32);
			this.CompList.Name = "CompList";
			this.CompList.Size = new System.Drawing.Size(314, 21);
			this.CompList.TabIndex = 5;
			// 
			// Properties
			// 
			this.Properties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 		| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.Properties.HideSelection = false;
			this.Properties.ImageIndex = 4;
			this.Properties.ImageList = this.imageList1;
			this.Properties.Location = new System.Drawing.Point(88, 64);
			this.Properties.Name = "Properties";
			this.Properties.SelectedImageIndex = 4;
			this.Properties.Size = new System.Drawing.Size(312, 176);
			this.Properties.Sorted = true;
			this.Properties.TabIndex = 6;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 7;
			this.label3.Text = "Property:";
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// BindDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(410, 279);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label3,
																		  this.Properties,
																		  this.CompList,
																		  this.label2,
																		  this.lblApplet,
																		  this.btnOk,
																		  this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BindDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Choose Bind Link";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOk_Click(object sender, EventArgs e)
		{
			bool ok = false;

			// The selected member's type comes from the PropertyInfo or MethodInfo stored in the
			// node's Tag.
			Type tnodeType = null;
			if (Properties.SelectedNode.Tag is PropertyInfo)
				tnodeType = ((PropertyInfo)Properties.SelectedNode.Tag).PropertyType;
			else if (Properties.SelectedNode.Tag is MethodInfo)
				tnodeType = ((MethodInfo)Properties.SelectedNode.Tag).ReturnType;

			switch (m_BindType)
			{
				case BindType.Primitive:
					// Type names are lowercased and looked up by substring in this list: the types
					// FillNode shows as simple values pass.
					if ("int32|string|double|datetime|int16|single|decimal|boolean".IndexOf(tnodeType.Name.ToLower()) > -1)
						ok = true;
					else
						MessageBox.Show("Destination node must be a primitive type");
					break;
				case BindType.Collection:
					if (typeof(IComponentCollection).IsAssignableFrom(tnodeType))
						ok = true;
					else
						MessageBox.Show("Destination node must be a component colleciton");
					break;
			}

			// The prefix is the combo text up to the character before '(', which also drops the
			// space before it. Walking up the parents prepends each node's text with a dot: combo
			// text Owner (X) with Address selected under Customer gives Owner plus
			// .Customer.Address, that is Owner.Customer.Address. With no '(' the prefix is null,
			// the join gives .Customer.Address and the leading dot is removed.
			if (ok)
			{
				// Figure out Result
				if (CompList.Text.IndexOf('(') > -1)
					m_Result = CompList.Text.Substring(0, CompList.Text.IndexOf('(') - 1);
				else
					m_Result = null;

				TreeNode tn = Properties.SelectedNode;
				string path = null;
				while (tn != null)
				{
					path = "." + tn.Text + path;
					tn = tn.Parent;
				}

				m_Result += path;
				if (m_Result.StartsWith("."))
					m_Result = m_Result.Substring(1); // Remove leading dot

				// Setting DialogResult to OK lets the caller tell an accepted choice apart from
				// Cancel, whose button is the form's CancelButton.
				DialogResult = DialogResult.OK;
				Close();
			}

		}
	}

}
