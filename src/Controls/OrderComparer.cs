/*
 * Sorts IOrdered items by descending Order with nulls last; any pair containing a non-null item
 * that is not IOrdered throws ArgumentException.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Welririx.UI.Web.Controls
{
    [Serializable()]
    public class OrderComparer : System.Collections.IComparer
	{
		int System.Collections.IComparer.Compare(object a, object b)
		{
			// Nulls?
			if((a == null) && (b == null))
				return 0;
			if(a == null)
				return 1;
			if(b == null)
				return -1;
			if((a is IOrdered) && (b is IOrdered))
			{
				IOrdered i1 = a as IOrdered;
				IOrdered i2 = b as IOrdered;
				// Negation puts the larger Order first: with Orders 5 and 1, 5.CompareTo(1) is
				// positive, so the result is negative and 5 sorts before 1.
				return -(i1.Order.CompareTo(i2.Order));
			}
			// Reached when either argument is not IOrdered.
			throw new System.ArgumentException("This comparer cannot compare types " + a.GetType().FullName + " and " + b.GetType().FullName);
		}
	}
}
