/*
 * Binds lists of domain objects to Android list rows, and supplies week pages to a view pager.
 * Each list adapter keeps the Activity it is given, for its LayoutInflater, and the caller's List
 * object itself, so Count and the indexer read whatever that list holds at the time. GetView
 * inflates a row layout only when no recycled view is passed in, and caches the row's child views
 * in a holder kept in the view's Tag. On every call it then rebinds the row's text and calls
 * ECSetBackgroundColor with the position. Row ids come either from a numeric field of the item or
 * from the position itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DaltaRex.Fragments;
using Android.Util;
using PelriTra;
using Android.OS;
using Android.Support.V4.App;
using Android.Graphics;

namespace DaltaRex.Adapters
{
    /// <summary>
    /// Shows each absence request's note and status text in the shared two-line row layout.
    /// </summary>
    public class AbsenceRequestsListAdapter : BaseAdapter<AbsencesRequest>
    {
        /// <summary>
        /// Used for its LayoutInflater when a row has to be inflated.
        /// </summary>
        private Activity context;

        /// <summary>
        /// This is the list object passed to the constructor, not a copy. Count and the indexer
        /// read it directly, so a position must stay below its current Count.
        /// </summary>
        private List<AbsencesRequest> items { get; set; }

        public AbsenceRequestsListAdapter(Activity context, List<AbsencesRequest> items)
        {
            this.context = context;
            this.items = items;
        }

        public override int Count
        {
            // There is no null check. The list passed to the constructor must not be null, or
            // Count throws.
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Standard view-holder reuse. A recycled row carries its holder in Tag, so
            // FindViewById runs only when a row is first inflated.
            IdDescItemHolder holder = null;

            if (convertView == null)
            {
                holder = new IdDescItemHolder();
                // A null root means the row is inflated without the list as its parent and is
                // returned as a standalone view. ListView attaches it after GetView returns.
                convertView = context.LayoutInflater.Inflate(Resource.Layout.MessagesDetail, null);

                holder.LblMainText = convertView.FindViewById<TextView>(Resource.Id.lblMainText);

                holder.LblSecondaryText = convertView.FindViewById<TextView>(Resource.Id.lblSecondaryText);
                holder.ImgvActionIndicator = convertView.FindViewById<ImageView>(Resource.Id.imgvDisclosure);

                convertView.Tag = holder;
            }
            else
                holder = (IdDescItemHolder)convertView.Tag;

            // Note goes on the first line and Status on the second, both shown as they are with no
            // formatting.
            holder.LblMainText.Text = this.items[position].Note;
            holder.LblSecondaryText.Text = this.items[position].Status;

            // Background is set on every bind, not only when inflating. Recycled rows move to new
            // positions, and the colour is passed the position.
            convertView.ECSetBackgroundColor(position);

            return convertView;
        }

        #region implemented abstract members of BaseAdapter

        public override long GetItemId(int position)
        {
            // Convert.ToInt64 throws if ID is not numeric.
            return Convert.ToInt64(this.items[position].ID);
        }
        #endregion

        #region implemented abstract members of BaseAdapter
        /// <summary>
        /// Returns the list entry itself, so an out-of-range position throws from List&lt;T&gt;.
        /// </summary>
        public override AbsencesRequest this[int position]
        {
            get
            {
                return this.items[position];
            }
        }
        #endregion


    }

    /// <summary>
    /// Who-is-in rows show an employee's name and day status.
    /// </summary>
    public class WhoIsInSimpleListAdapter : BaseAdapter<EmployeeDayStatusVM>
    {
        private Activity context;

        private List<EmployeeDayStatusVM> items { get; set; }

        public WhoIsInSimpleListAdapter(Activity context, List<EmployeeDayStatusVM> items)
        {
            this.context = context;
            this.items = items;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Uses the same holder reuse and MessagesDetail row as AbsenceRequestsListAdapter.GetView.
        /// Only the bound fields differ, with Name over Status.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            IdDescItemHolder holder = null;

            if (convertView == null)
            {
                holder = new IdDescItemHolder();
                convertView = context.LayoutInflater.Inflate(Resource.Layout.MessagesDetail, null);

                holder.LblMainText = convertView.FindViewById<TextView>(Resource.Id.lblMainText);

                holder.LblSecondaryText = convertView.FindViewById<TextView>(Resource.Id.lblSecondaryText);
                holder.ImgvActionIndicator = convertView.FindViewById<ImageView>(Resource.Id.imgvDisclosure);

                convertView.Tag = holder;
            }
            else
                holder = (IdDescItemHolder)convertView.Tag;

            holder.LblMainText.Text = this.items[position].Name;
            holder.LblSecondaryText.Text = this.items[position].Status;

            convertView.ECSetBackgroundColor(position);

            return convertView;
        }

        #region implemented abstract members of BaseAdapter

        /// <summary>
        /// Converts ID the same way as AbsenceRequestsListAdapter, so a value that cannot convert
        /// to a whole number throws here too.
        /// </summary>
        public override long GetItemId(int position)
        {
            return Convert.ToInt64(this.items[position].ID);
        }
        #endregion

        #region implemented abstract members of BaseAdapter
        public override EmployeeDayStatusVM this[int position]
        {
            get
            {
                return this.items[position];
            }
        }
        #endregion


    }
    /// <summary>
    /// Derives from Java.Lang.Object because View.Tag holds a Java object, and a plain C# class
    /// could not be stored there. The three adapters that share the MessagesDetail layout use it.
    /// </summary>
    public class IdDescItemHolder : Java.Lang.Object
    {
        public TextView LblMainText { get; set; }
        public TextView LblSecondaryText { get; set; }
        public ImageView ImgvActionIndicator { get; set; }
    }


    /// <summary>
    /// Holds the same list reference that TimeSheetUserListFragment appends to, so Count grows
    /// along with that list.
    /// </summary>
    public class EmployeeSimpleListAdapter : BaseAdapter<Employee>
    {
        private Activity context;

        /// <summary>
        /// Callers can read this list, but only the constructor sets it, so the adapter stays bound
        /// to the list it was created with.
        /// </summary>
        public List<Employee> items { get; private set; }

        public EmployeeSimpleListAdapter(Activity context, List<Employee> items)
        {
            this.context = context;
            this.items = items;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            IdDescItemHolder holder = null;

            if (convertView == null)
            {
                holder = new IdDescItemHolder();
                convertView = context.LayoutInflater.Inflate(Resource.Layout.MessagesDetail, null);

                holder.LblMainText = convertView.FindViewById<TextView>(Resource.Id.lblMainText);

                holder.LblSecondaryText = convertView.FindViewById<TextView>(Resource.Id.lblSecondaryText);
                holder.ImgvActionIndicator = convertView.FindViewById<ImageView>(Resource.Id.imgvDisclosure);

                convertView.Tag = holder;
            }
            else
                holder = (IdDescItemHolder)convertView.Tag;

            // Full name goes on the first line and the employee id string on the second.
            holder.LblMainText.Text = this.items[position].FullName;
            holder.LblSecondaryText.Text = this.items[position].EmployeeID;

            convertView.ECSetBackgroundColor(position);

            return convertView;
        }

        #region implemented abstract members of BaseAdapter

        public override long GetItemId(int position)
        {
            // Employee IDs must parse as whole numbers, or GetItemId throws from Convert.ToInt64.
            return Convert.ToInt64(this.items[position].EmployeeID);
        }
        #endregion

        #region implemented abstract members of BaseAdapter
        public override Employee this[int position]
        {
            get
            {
                return this.items[position];
            }
        }
        #endregion
    }


    /// <summary>
    /// Records the last index tapped in a single-choice dialog. It stays 0 if nothing is tapped.
    /// </summary>
    public class DialogSingleItemListener : Java.Lang.Object, IDialogInterfaceOnClickListener
    {
        public int SelectedIndex { get; private set; }

        public void OnClick(IDialogInterface dialog, int which)
        {
            // For list items Android passes the tapped item's position here. A click on a dialog
            // button passes that button's negative constant instead, which would be stored the
            // same way.
            SelectedIndex = which;
        }
    }

    /// <summary>
    /// Leave history rows with type, status, date range, hours per day and total, reason, and a
    /// status icon.
    /// </summary>
    public class PtoHistoryListAdapter : BaseAdapter<AbsencesRequest>
    {
        private Activity context;

        public List<AbsencesRequest> items { get; private set; }

        public PtoHistoryListAdapter(Activity context, List<AbsencesRequest> items)
        {
            this.context = context;
            this.items = items;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Uses its own holder and row layout, because a history row has five text fields and a
            // status icon.
            PtoHistoryItemHolder holder = null;
            if (convertView == null)
            {
                holder = new PtoHistoryItemHolder();
                convertView = context.LayoutInflater.Inflate(Resource.Layout.PtoHistoryRowLayout, null);

                holder.LblAbsenceType = convertView.FindViewById<TextView>(Resource.Id.lblAbsenceType);
                holder.LblAbsenceStatus = convertView.FindViewById<TextView>(Resource.Id.lblAbsenceStatus);
                holder.LblDateRange = convertView.FindViewById<TextView>(Resource.Id.lblDateRange);
                holder.LblHours = convertView.FindViewById<TextView>(Resource.Id.lblHours);
                holder.LblAbsenceReason = convertView.FindViewById<TextView>(Resource.Id.lblReason);

                holder.ImgAbseneStatus = convertView.FindViewById<ImageView>(Resource.Id.imgActionIndicator);

                convertView.Tag = holder;
            }
            else
                holder = (PtoHistoryItemHolder)convertView.Tag;
            // The background is set before the text is bound. The order does not matter here,
            // since neither step reads what the other writes.
            convertView.ECSetBackgroundColor(position);

            // Read once, so every label below comes from the same entry.
            AbsencesRequest requestItem = this.items[position];

            holder.LblAbsenceType.Text = requestItem.TypeName;
            holder.LblAbsenceStatus.Text = requestItem.Status;
            // One date shows alone. Several dates show first to last, which assumes Dates is in
            // order. An empty Dates list would throw here.
            holder.LblDateRange.Text = (requestItem.Dates.Count == 1) ? PelriTra.Converters.FromMls1970(requestItem.Dates[0]).ToString("MMMM dd, yyyy") :
                String.Format("{0:MMMM dd, yyyy} to {1:MMMM dd, yyyy}",
                PelriTra.Converters.FromMls1970(requestItem.Dates[0]), PelriTra.Converters.FromMls1970(requestItem.Dates[requestItem.Dates.Count - 1]));

            // TotalHours is per day, and the total is that times the number of dates. For example,
            // 8 hours over 3 dates gives 8 hours, total 24.
            holder.LblHours.Text = String.Format("{0} {1} - {2} {3}", Converters.DecimalHoursToString(requestItem.TotalHours),
                context.GetString(Resource.String.hours), context.GetString(Resource.String.total), Converters.DecimalHoursToString(requestItem.TotalHours * requestItem.Dates.Count));

            holder.LblAbsenceReason.Text = requestItem.Note;

            // Status is compared case-insensitively. Anything other than disapproved or approved
            // gets the pending arrow. A null Status throws here.
            string requestStatus = requestItem.Status.ToLowerInvariant();
            // For example, "Approved" becomes "approved" and gets the checkmark, while "Pending"
            // or any other text gets the green arrow.
            int imgResource = requestStatus == "disapproved" ? Resource.Drawable.warning_icon :
                requestStatus == "approved" ? Resource.Drawable.checkmark_icon : Resource.Drawable.arrow_right_green;

            holder.ImgAbseneStatus.SetImageResource(imgResource);

            return convertView;
        }

        #region implemented abstract members of BaseAdapter

        /// <summary>
        /// Rows have no stable id, so the position is used as the id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        #endregion

        #region implemented abstract members of BaseAdapter
        public override AbsencesRequest this[int position]
        {
            get
            {
                return this.items[position];
            }
        }
        #endregion


    }

    /// <summary>
    /// Subclasses Java.Lang.Object so it can be stored in Tag, like IdDescItemHolder. It has one
    /// property for each view in PtoHistoryRowLayout that GetView fills.
    /// </summary>
    public class PtoHistoryItemHolder : Java.Lang.Object
    {
        public TextView LblAbsenceType { get; set; }
        public TextView LblAbsenceStatus { get; set; }
        public TextView LblDateRange { get; set; }
        public TextView LblHours { get; set; }
        public TextView LblAbsenceReason { get; set; }
        public ImageView ImgAbseneStatus { get; set; }
    }

    /// <summary>
    /// Each TimeRange row shows its ToString text. The indexer returns that same text as well.
    /// </summary>
    public class DateRangeListAdapter : BaseAdapter<string>
    {
        private Activity context;

        /// <summary>
        /// Typed as TimeRange even though the base class is BaseAdapter&lt;string&gt;. Callers that
        /// need the range itself must read it from this list, because the indexer returns only
        /// text.
        /// </summary>
        public List<PelriTra.TimeRange> items { get; private set; }

        public DateRangeListAdapter(Activity context, List<PelriTra.TimeRange> items)
        {
            this.context = context;
            this.items = items;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            EmployeeHolder holder = null;

            if (convertView == null)
            {
                holder = new EmployeeHolder();
                // Android's built-in one-line layout. Its single TextView has the platform id
                // Text1, which is looked up just below.
                convertView = context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem1, null);

                holder.TextView1 = convertView.FindViewById<TextView>(Android.Resource.Id.Text1);

                // Colour and size are set only at inflation. They are the same for every row, and
                // a recycled row keeps them.
                holder.TextView1.SetTextColor(Color.Gray);
                holder.TextView1.SetTextSize(ComplexUnitType.Dip, 20);

                convertView.Tag = holder;
            }
            else
                holder = (EmployeeHolder)convertView.Tag;
            convertView.ECSetBackgroundColor(position);

            // Concatenating with an empty string calls the range's ToString. A null entry gives an
            // empty string instead of throwing.
            holder.TextView1.Text = this.items[position]+"";

            return convertView;
        }

        #region implemented abstract members of BaseAdapter

        public override long GetItemId(int position)
        {
            // Position ids change when items are inserted or reordered, so they identify a row
            // only within the current contents of the list.
            return position;
        }
        #endregion

        #region implemented abstract members of BaseAdapter
        public override string this[int position]
        {
            get
            {
                return this.items[position] + "";
            }
        }
        #endregion
    }

    /// <summary>
    /// Single-TextView holder used by DateRangeListAdapter. It derives from Java.Lang.Object so it
    /// can be stored in the row's Tag.
    /// </summary>
    public class EmployeeHolder : Java.Lang.Object
    {
        public TextView TextView1 { get; set; }
    }

    /// <summary>
    /// Lists absence types. Each row shows the type name as its title and the available hours,
    /// formatted by DecimalHoursToString, as its subtitle.
    /// </summary>
    public class PtoAbsenceTypesListAdapter : BaseAdapter<PtoVM>
    {
        private Activity context;

        public List<PtoVM> items { get; private set; }

        public PtoAbsenceTypesListAdapter(Activity context, List<PtoVM> items)
        {
            this.context = context;
            this.items = items;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            PtoAbsenceTypeItemHolder holder = null;
            if (convertView == null)
            {
                holder = new PtoAbsenceTypeItemHolder();
                convertView = context.LayoutInflater.Inflate(Resource.Layout.PtoAbsenceTypeLayout, null);

                holder.LblTitle = convertView.FindViewById<TextView>(Resource.Id.lblTitle);
                holder.LblSubtitle = convertView.FindViewById<TextView>(Resource.Id.lblSubtitle);
                convertView.Tag = holder;
            }
            else
                holder = (PtoAbsenceTypeItemHolder)convertView.Tag;

            holder.LblTitle.Text = this.items[position].AbsenceTypeName;
            // Only the formatted hours are shown. Unlike the history rows, no unit text is added
            // from resources.
            holder.LblSubtitle.Text = Converters.DecimalHoursToString(this.items[position].HoursAvailable); 
            
            convertView.ECSetBackgroundColor(position);

            return convertView;
        }

        #region implemented abstract members of BaseAdapter

        public override long GetItemId(int position)
        {
            // Uses the absence type id as the row id, so a click handler gets the type directly.
            return this.items[position].AbsenceTypeID;
        }
        #endregion

        #region implemented abstract members of BaseAdapter
        public override PtoVM this[int position]
        {
            get
            {
                return this.items[position];
            }
        }
        #endregion


    }

    /// <summary>
    /// Holds the two labels of PtoAbsenceTypeLayout, so rebinding a recycled row needs no lookups.
    /// </summary>
    public class PtoAbsenceTypeItemHolder : Java.Lang.Object
    {
        public TextView LblTitle { get; set; }
        public TextView LblSubtitle { get; set; }
    }

    /// <summary>
    /// Weekly schedule pages. Index 250 is offset 0, the middle of 500 pages, which lets the user
    /// page about 250 weeks back or forward.
    /// </summary>
    public class SchedulePagerAdapter : FragmentPagerAdapter
    {
        /// <summary>
        /// The fragment manager is handed to FragmentPagerAdapter. It keeps each page fragment it
        /// creates there, and calls GetItem only for an index whose fragment it does not already
        /// have.
        /// </summary>
        public SchedulePagerAdapter(Android.Support.V4.App.FragmentManager fm)
            : base(fm)
        {
        }

        /// <summary>
        /// A new fragment is created for each requested index, and its offset is passed in before
        /// the fragment goes back to the pager.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            var scheduleFragment = new WeeklyScheduleFragment();
            // For example, position 248 loads the week two weeks before the reference week.
            scheduleFragment.MoveTo(position - 250);

            return scheduleFragment;
        }

        public override int Count
        {
            get
            {
                // Indexes run from 0 to 499, so offsets run from -250 at index 0 to 249 at index
                // 499. That allows one fewer week forward than back.
                return 500;
            }
        }
    }
}
