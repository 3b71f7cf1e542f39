/*
 * Holds a menu selection as an item value and a sub menu id, and converts it to and from one
 * string of the form "item;submenu". ConvertFrom splits on ';' and ConvertTo joins with ';', so
 * "rule1;sub2" round-trips unchanged while "rule1" comes back as "rule1;".
 */
using System;
using System.ComponentModel;

namespace Welririx.UI.Web.Controls
{
	[TypeConverter(typeof(Welririx.UI.Web.Controls.MenuValueConverter))]
	public class MenuValue
	{
		string m_SelectedRuleId;
		string m_SubMenuId;
		/// <summary>
		/// Backed by m_SelectedRuleId; the converter fills it with the text before the first ';'.
		/// </summary>
		public string ItemValue
		{
			get
			{
				return m_SelectedRuleId;
			}
			set
			{
				m_SelectedRuleId = value;
			}
		}
		public string SubMenuId
		{
			get
			{
				return m_SubMenuId;
			}
			set
			{
				m_SubMenuId = value;
			}
		}
	}

	public class MenuValueConverter : TypeConverter
	{
		public override bool
		  CanConvertFrom(ITypeDescriptorContext context,
						 Type sourceType)
		{
			// True for string and for any type string derives from or implements, such as object.
			return (sourceType.IsAssignableFrom(typeof(string)));
		}
		public override bool
		  CanConvertTo(ITypeDescriptorContext context,
					   Type destinationType)
		{
			return (typeof(string).IsAssignableFrom(destinationType));
		}
		public override Object
		  ConvertFrom(ITypeDescriptorContext context,
					  System.Globalization.CultureInfo culture,
					  Object value)
		{
			// Without a ';' the whole string becomes the item value and the sub menu id is
			// empty. Text after a second ';' is dropped.
			if (value.GetType().IsAssignableFrom(typeof(string)))
			{
				String strValue = value as String;
				MenuValue menuItemValue = new MenuValue();
				string[] valueString = strValue.Split(';');
				menuItemValue.ItemValue = valueString[0];
				menuItemValue.SubMenuId = valueString.Length > 1 ? valueString[1] : string.Empty;
				return menuItemValue;
			}
			throw new NotSupportedException();
		}
		public override Object
		  ConvertTo(ITypeDescriptorContext context,
				System.Globalization.CultureInfo culture,
				Object value,
				Type destinationType)
		{
			MenuValue menuItemValue = value as MenuValue;

			if (typeof(string).IsAssignableFrom(destinationType))
			{
				// A null SubMenuId concatenates as empty, so the result still ends with ';'.
				return menuItemValue.ItemValue + ';' + menuItemValue.SubMenuId;
			}
			throw new NotSupportedException();
		}
	}

}
