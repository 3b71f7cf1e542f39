using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Collection of labels.
	/// </summary>
	public class LabelCollection : CollectionBase 
	{
		/// <summary>Parent container that contains us</summary>
		private TextTemplate m_Parent;

		/// <summary>Construct a Label collection object</summary>
		public LabelCollection( TextTemplate parent )
		{
			m_Parent = parent;
		}

		/// <summary>Adds a label and a reference to it's linkbutton parent to the collection</summary>
		/// <param name="label">label to add to the collection</param>
		public void Add( Label label )
		{
			this.List.Add( label );
			if ( null != m_Parent )
			{
				// Labels also become children of the parent control so they take part in the page
				// lifecycle. A collection with no parent, as made by Clone, skips this.
				m_Parent.Controls.Add( label );
			}
		}

		/// <summary>Get or Set a Label from the collection</summary>
		/// <param name="i">index of the label</param>
		public Label this[ int i ]
		{
			get 
			{
				// An index past the end returns null instead of throwing. A negative index still
				// throws.
				if ( i >= this.List.Count )
				{
					return null;
				}
				
				return this.List[ i ] as Label;
			}
			set
			{
				// Pads with nulls up to the index. For example, setting index 3 on an empty list
				// adds four nulls and then replaces slot 3. It bypasses List and does not add the
				// label to the parent's Controls.
				while ( i >= this.List.Count )
				{
					this.InnerList.Add( null );
				}
				
				this.InnerList[ i ] = value; 
			}
		}

		public LabelCollection Clone()
		{
			// This is a shallow copy with no parent. Both collections hold the same Label
			// instances.
			LabelCollection local = new LabelCollection( null );
			for( int i = 0; i < this.InnerList.Count; i++ )
				local.InnerList.Add( this.InnerList[ i ] );
			return local;
		}
	}
}
