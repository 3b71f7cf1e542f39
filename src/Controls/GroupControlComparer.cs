/*
 * Orders WebControls by their pixel TOP style, then LEFT, top-to-bottom and left-to-right. For
 * example, a at TOP 10px LEFT 50px and b at TOP 10px LEFT 20px have equal tops, so 50 > 20 returns
 * 1 and a sorts after b.
 */
using System;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace Welririx.UI.Web.Controls
{
	public class GroupControlComparer : System.Collections.IComparer
	{
		int IComparer.Compare(object a,object b)
		{
		    WebControl c = b as WebControl;
			WebControl d = a as WebControl;

			int topc = 0;
			int topd = 0;
			// Both controls need numeric TOP and LEFT styles; a missing or non-numeric value makes
			// Replace or Parse throw.
			topc = Int32.Parse(d.Style["TOP"].Replace("px",""));
			topd = Int32.Parse(c.Style["TOP"].Replace("px",""));

			if(topc < topd)
			{
				return -1;
			}
			if(topc > topd)
			{
				return 1;
			}

			int leftc = Int32.Parse(d.Style["LEFT"].Replace("px",""));
			int leftd = Int32.Parse(c.Style["LEFT"].Replace("px",""));
			if(leftc < leftd)
			{
				return -1;
			}
			else if(leftc > leftd)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}
}
