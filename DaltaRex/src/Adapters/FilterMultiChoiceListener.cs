/*
 * Copies each checkbox change of a multi-choice dialog into a bool array shared with the caller,
 * which reads the final selection from it.
 */
using System;
using Android.Content;
using Android.Runtime;


namespace DaltaRex.Adapters
{
	public class FilterMultiChoiceListener : Java.Lang.Object, IDialogInterfaceOnMultiChoiceClickListener
	{
		public bool[] SelectedFilters{ get; private set;}

		public FilterMultiChoiceListener(bool[] SelectedFilters)
		{
			this.SelectedFilters = SelectedFilters;
		}

		public void OnClick (IDialogInterface dialog, int which, bool isChecked)
		{
			SelectedFilters [which] = isChecked;
		}
	}
}
