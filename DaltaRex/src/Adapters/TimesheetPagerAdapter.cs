/*
 * ZoomOutPageTransformer shrinks and fades ViewPager pages as they leave the centre, and
 * TimeSheetPagerAdapter builds a TimeSheetFragment for each position. Positions are shifted by 500
 * before MoveTo, so position 500 is offset 0. With 501 pages that is the last page, and with 999
 * pages the offsets run from -500 to +498.
 */
using System;
using Android.Support.V4.App;
using Android.Graphics;
using Android.Views;
using DaltaRex.Fragments;
using Android.Support.V4.View;
using Android.Runtime;

namespace DaltaRex.Adapters
{
    public class ZoomOutPageTransformer : Java.Lang.Object, ViewPager.IPageTransformer
    {
        private static float MIN_SCALE = 0.85f;
        private static float MIN_ALPHA = 0.5f;

        public void TransformPage(View page, float position)
        {
            int pageWidth = page.Width;
            int pageHeight = page.Height;

            // Position 0 (centred) gives scale 1 and alpha 1; position -0.1 gives scale 0.9 and
            // alpha 0.5 + 0.05/0.15 × 0.5 ≈ 0.67; beyond 0.15 either way the scale stays at 0.85
            // and alpha at 0.5.
            float scaleFactor = Math.Max(MIN_SCALE, 1 - Math.Abs(position));
            float vertMargin = pageHeight * (1 - scaleFactor) / 2;
            float horzMargin = pageWidth * (1 - scaleFactor) / 2;

            // Pages left of centre move right and pages right of centre move left, which pulls
            // shrunken pages toward the middle.
            if (position < 0)
            {
                page.TranslationX = (horzMargin - vertMargin / 2);
            }
            else
            {
                page.TranslationX = (-horzMargin + vertMargin / 2);
            }

            // Scale the page down (between MIN_SCALE and 1)
            page.ScaleX = scaleFactor;
            page.ScaleY = scaleFactor;

            // Fade the page relative to its size.
            page.Alpha = MIN_ALPHA +
                    (scaleFactor - MIN_SCALE) /
                    (1 - MIN_SCALE) * (1 - MIN_ALPHA);
        }
    }

    public class TimeSheetPagerAdapter : FragmentPagerAdapter
    {
        public string EmployeeId { get; set; }

        public TimeSheetPagerAdapter(FragmentManager fm) : base(fm) { }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            TimeSheetFragment tsf = new TimeSheetFragment()
            {
                EmployeeId = this.EmployeeId
            };
            tsf.MoveTo(position - 500);

            return tsf;
        }

        public override int Count
        {
            get
            {
                // Allowing posted entries adds 498 pages after offset 0.
                if (PelriTra.Globals.LoggedInUserData.TimeSheetAllowPostEntries)
                    return 999;
                else
                    return 501;
            }
        }
    }
}
