using System;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// FieldReference class
	/// </summary>
	public class FieldReference
	{
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strInitValue"></param>
		/// <param name="type"></param>
		public FieldReference(string strName, string strInitValue, FieldReferenceType type)
		{
			// Name and initial value are stored as given, so a null argument replaces the
			// empty-string default.
			Name = strName;
			InitialValue = strInitValue;
			Type = type;
		}

		private FieldReferenceType m_Type;
		private string m_strName = string.Empty;
		private string m_strInitValue = string.Empty;

		/// <summary>
		/// property for Name
		/// </summary>
		public string Name
		{ 
			get { return m_strName; } 
			set { m_strName	= value; }	
		}

		/// <summary>
		/// Property for fields intialvalue
		/// </summary>
		public string InitialValue
		{ 
			get { return m_strInitValue; } 
			set { m_strInitValue = value; }	
		}

		/// <summary>
		/// property for FieldReferenceType
		/// </summary>
		public FieldReferenceType Type
		{ 
			get { return m_Type; } 
			set { m_Type = value; }	
		}
	}
}
