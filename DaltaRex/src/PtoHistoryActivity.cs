using Android.App;
using Android.OS;
using DaltaRex.Fragments;

namespace DaltaRex
{
	/// <summary>
	/// Hosts PtoHistoryFragment, opened from the PTO screen's history item.
	/// </summary>
	[Activity (Label = "@string/pto", Icon = "@drawable/ic_icon")]
	public class PtoHistoryActivity : BaseActivity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.activity_pto_history);
			ShowFragment (new PtoHistoryFragment ());
		}
	}
}
