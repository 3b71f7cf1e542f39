/*
 * Describes one file to include in a page, with its namespace and a common-utility flag; assigning
 * ScriptName classifies the file by extension, and Type reports that classification.
 */
using System;

namespace Welririx.UI.Web.Controls
{
	public class ScriptFileReference
	{
		private FileReferenceType m_Type;
		private bool m_CommonUtility;
		private string m_strName = string.Empty;
        private string m_namespace = "h"; // For legacy code, default namespace "h"

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ScriptFileReference()
		{
		}

		/// <summary>
		/// Constructs the file reference based on the passed in name.
		/// </summary>
		public ScriptFileReference(string name, string nspace)
		{
			// Goes through the ScriptName setter rather than the field so that Type is set too.
			this.ScriptName = name;
            this.m_namespace = nspace;
		}

        public ScriptFileReference(string name, bool commonUtility, string nspace)
        {
            this.ScriptName = name;
            this.m_CommonUtility = commonUtility;
            this.m_namespace = nspace;
        }

        public string Namespace
        {
            get { return m_namespace; }
        }

		public string ScriptName
		{
			get { return m_strName; }
			set
			{
				// Extensions are tested case-insensitively in this order, and a match must end the
				// name. "Main.JS" gives JavaScript, while "page.html" has ".htm" at index 4, not
				// 5, so it falls through to Resources. A null name throws NullReferenceException.
				if (value.ToLower().LastIndexOf(".js") == value.Length - 3)
					m_Type = FileReferenceType.JavaScript;
				else if (value.ToLower().LastIndexOf(".htm") == value.Length - 4)
					m_Type = FileReferenceType.HTML;
				else if (value.ToLower().LastIndexOf(".htc") == value.Length - 4)
					m_Type = FileReferenceType.Class;
				else if (value.ToLower().LastIndexOf(".sp") == value.Length - 3)
					m_Type = FileReferenceType.SinglePageScript;
				else if (value.ToLower().LastIndexOf(".css") == value.Length - 4)
					m_Type = FileReferenceType.StyleSheet;
				else if (value.ToLower().LastIndexOf(".vbs") == value.Length - 4)
					m_Type = FileReferenceType.VBScript;
				else
					m_Type = FileReferenceType.Resources;

				// The name is kept with its original casing; only the comparison is lowercased.
				m_strName = value;
			}
		}

		public FileReferenceType Type
		{
			get { return m_Type; }
		}

		public bool IsCommonUtility
		{
			get { return m_CommonUtility;}
			set { m_CommonUtility = value;}
		}
	}
}
