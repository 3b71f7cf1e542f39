using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// This is a collection of ButtonItem objects.  It is enumerable and
	/// has the standard Add, and Remove methods, as well as the common
	/// Item accessor.
	/// </summary>
	public class ButtonCollection : System.Collections.CollectionBase, IStateManager
	{ 
		/// <summary>
		/// Only tracks the flag; neither adding nor removing items depends on it.
		/// </summary>
		private bool m_Track = false;
        public Button this[int index]
		{
			get
			{
                return (Button)List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		#region MultiControl State Management
		public bool IsTrackingViewState
		{
			get { return m_Track; }
		}
		public void TrackViewState()
		{
			m_Track = true;
		}
		public void LoadViewState(object state)
		{
			List.Clear();
			foreach (Button button in (IList) state)
				List.Add(button);
		}
		/// <summary>
		/// Returns the live inner list rather than a copy, so later changes show up in the saved
		/// state.
		/// </summary>
		public object SaveViewState()
		{
			return List;
		}
		#endregion
		// Make sure a button of the same predefined type is not already present
		private bool OkToAdd(Button button, out int existingIndex)
		{
            bool okToAdd = true;
			Button.PredefinedButtons type = button.PredefinedType;
			existingIndex = -1;

			switch(type)
			{
				// An unlimited number of these types are allowed
				case Button.PredefinedButtons.Divider :
				case Button.PredefinedButtons.Spacer :
					break;
				default: 
					for (int i = 0 ; i < InnerList.Count ; i++)
					{
                        Button existingItem = InnerList[i] as Button;

                        // An existing item of type None never blocks, but a new None is still
                        // compared. In practice the check is type equality with non-None items.
                        if (existingItem.PredefinedType != Button.PredefinedButtons.NotAPredefinedButton &&
                            existingItem.PredefinedType == type)
                        {
                            okToAdd = false;
                            existingIndex = i;
                            break;
                        }
					}
					break;
			}
			return okToAdd;
		}
		/// <summary>
		/// Adds the instance of button.
		/// </summary>
		/// <returns>The 0 based index of where the 
		/// button was added - 
		/// returns the index of the existing button of the same type
		/// if button could not be added.</returns>
        public int Add(Button btn)
        {
			int existingIndex;
			if (OkToAdd(btn, out existingIndex))
			{
				return List.Add(btn);
			}
			// On rejection, the index returned points to the existing button, not the new one, so
			// callers cannot tell an add from a rejection by the return value alone.
			return existingIndex;
		}
        public int AddAtBeginning(Button btn)
        {
			int existingIndex;
			if (OkToAdd(btn, out existingIndex))
			{
				List.Insert(0, btn); 
				return 0;
			}
			return existingIndex;
		}
        public void Remove(Button btn)
        {
            List.Remove(btn);
        }
        public void AddButtonAt(int iIndex, Button oBtn)
        {
			int existingIndex;
			if (OkToAdd(oBtn, out existingIndex))
			{
                // A rejected button is ignored with no return value or exception.
                List.Insert(iIndex, oBtn);
			}
        }
        public void RemoveButtonAt(int iIndex)
        {
            List.RemoveAt(iIndex);
        }
		/// <summary>
		/// Finds the index of a specified button.
		/// </summary>
		/// <param name="buttonType">The type of button to find in the 
		/// collection.</param>
		/// <returns>The 0 based index of where the 
		/// button was found - 
		/// returns -1 if button could not be found.</returns>
		public int FindButton(Button.PredefinedButtons buttonType)
		{
			for(int i=0;i<InnerList.Count;i++)
			{
				Button buttonItem = InnerList[i] as Button;

				if(buttonItem.PredefinedType == buttonType)
				{
					return i;
				}
			}
			return -1;
		}
    }
}
