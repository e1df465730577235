/*
 * Pages timecard fragments for one employee. Position p moves its fragment to offset p − 500.
 */
using Android.Support.V4.App;
using DaltaRex.Fragments;

namespace DaltaRex.Adapters
{
	public class TimecardPagerAdapter : FragmentPagerAdapter
	{
		public string EmployeeId { get; set; }
		
		public TimecardPagerAdapter(FragmentManager fm) : base(fm) { }

		public override Fragment GetItem(int position)
		{
			var item = new TimeCardFragment { EmployeeId = EmployeeId };
			// With 501 pages, offsets run from −500 at position 0 up to 0.
			item.MoveTo(position - 500);
			return item;
		}
		
		public override int Count
		{
			get { return 501; }
		}
	}
}
