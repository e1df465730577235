/*
 * Shows the settings screen: it inflates the view, sets the title, then binds the punch-reminder
 * switch to a stored boolean preference, reading it once on creation and writing it back on every
 * toggle.
 */
using System;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Preferences;
using Android.App;

namespace DaltaRex.Fragments
{
	/// <summary>
	/// Settings screen with the punch-reminder switch.
	/// </summary>
	class PreferecesFragment : BaseFragment
	{
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			
			View view = inflater.Inflate(Resource.Layout.fragmentAboutUs, null);
			SetTitle(Resource.String.settings);
			ConfPunchReminder (view);

			return view;
		}

		void ConfPunchReminder(View _view){

			Switch switchPunchReminder = _view.FindViewById<Switch>(Resource.Id.switchPunchReminder);		
			// Checked is set before the CheckedChange handler is attached, so loading the stored
			// value does not write it back.
			switchPunchReminder.Checked = _preference.GetBoolean(PelriTra.DataStorageKeys.PUNC_REMINDER);

			// Each toggle writes to preferences straight away; there is no save step.
			switchPunchReminder.CheckedChange+= (object sender, CompoundButton.CheckedChangeEventArgs e) => {
				_preference.PutBoolean(PelriTra.DataStorageKeys.PUNC_REMINDER, e.IsChecked);
			};
		}

	}		
}
