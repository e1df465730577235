/*
 * Pull-to-refresh layout that only starts a refresh when neither its first child nor any view
 * nested inside it can scroll further up.
 */
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Support.V4.Widget;
using System.Collections.Generic;
using Android.Views;
using Android.Support.V4.View;
using System.Linq;

namespace DaltaRex.Adapters
{
    public class ScrollChildSwipeRefreshLayout : SwipeRefreshLayout
    {
        public ScrollChildSwipeRefreshLayout(Context context)
            : base(context)
        {
        }

        public ScrollChildSwipeRefreshLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public override bool CanChildScrollUp()
        {
            View v = GetChildAt(0);
			// Direction -1 asks about scrolling up, and Any stops the walk at the first view that
			// can.
			return GetChildrenRecursively (v).Any (x => ViewCompat.CanScrollVertically (x, -1));
        }

		public IEnumerable<View> GetChildrenRecursively(View v)
		{
			// With no child the sequence is empty, so Any returns false and refresh is allowed.
			if (v == null)
				yield break;
			
			yield return v;

			var grp = v as ViewGroup;
			if (grp != null)
			{
				for (var i = 0; i < grp.ChildCount; ++i)
				{
					foreach (var x in GetChildrenRecursively(grp.GetChildAt(i)))
						yield return x;
				}
			}
		}
    }
}
