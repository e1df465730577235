/*
 * Binds TimeCardLogVM records to editable timecard rows showing a weekday, an in time, an out time
 * and a delete icon. Tapping a time label or the icon raises _LogSelectedIn, _LogSelectedOut or
 * _LogToDelete with the record's Identificator. Click handlers read the id from the clicked view's
 * Tag at click time, and GetView rewrites those tags on every bind, so a recycled row reports the
 * record it currently shows. Whether each time string parses decides between a formatted time, the
 * Open label and raw text.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PelriTra;

using Android.Graphics;

namespace DaltaRex.Adapters
{
    internal class TimeCardEditHolder : Java.Lang.Object
    {
        public TextView lblTimeIn { get; set; }
        public TextView lblTimeOut { get; set; }
        public ImageView btnDelete { get; set; }
        public TextView lblDay { get; set; }
    }

    public class TimecardEditAdapter : BaseAdapter<TimeCardLogVM>
    {
        /// <summary>
        /// Subscribers receive the record's Identificator, or -1 when the tapped view carries no
        /// tag.
        /// </summary>
        public event Action<int> _LogSelectedIn;
        public event Action<int> _LogSelectedOut;
        public event Action<int> _LogToDelete;

        private Activity _context;
        private List<TimeCardLogVM> _logs;

        public TimecardEditAdapter(Activity context, List<TimeCardLogVM> logs)
        {
            _context = context;
            _logs = logs;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            TimeCardEditHolder holder;

            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.TimeCardEditRow, null);
                holder = new TimeCardEditHolder()
                            {
                                lblTimeIn = view.FindViewById<TextView>(Resource.Id.timecard_row_message1),
                                lblTimeOut = view.FindViewById<TextView>(Resource.Id.timecard_row_message),
                                btnDelete = view.FindViewById<ImageView>(Resource.Id.btnDelete),
                                lblDay = view.FindViewById<TextView>(Resource.Id.timecard_row_name)
                            };

                // Handlers are wired only at inflation; wiring them on every bind would stack
                // another handler on each recycled row.
                holder.lblTimeIn.Click += (sender, e) =>
                {
                    int LogId = (int)((sender as TextView).Tag ?? -1);
                    if (_LogSelectedIn != null)
                        _LogSelectedIn(LogId);
                };

                holder.lblTimeOut.Click += (sender, e) =>
                {
                    int LogId = (int)((sender as TextView).Tag ?? -1);
                    if (_LogSelectedOut != null)
                        _LogSelectedOut(LogId);
                };

                holder.btnDelete.Click += (sender, e) =>
                {
                    int logId = (int)((sender as View).Tag ?? -1);
                    if (_LogToDelete != null)
                        _LogToDelete(logId);
                };

                view.Tag = holder;
            }
            else
            {
                holder = view.Tag as TimeCardEditHolder;
            }

            // A missing or empty list leaves the inflated row unfilled.
            if (_logs == null || _logs.Count == 0)
            {
                return view;
            }

            DateTime tin, tout;
            TimeCardLogVM log = _logs[position];

            if (log == null)
                return view;

            // A recycled row may still carry the cross-day colour of the record it showed before;
            // the in-time label keeps the default colour.
            holder.lblTimeOut.SetTextColor(holder.lblTimeIn.TextColors);

            // Parsing uses the current culture; on success the day label shows the uppercased
            // weekday abbreviation, e.g. MON.
            if (DateTime.TryParse(log.TimeIn, out tin))
            {
                holder.lblTimeIn.Text = DateToString(tin);
                holder.lblTimeIn.Tag = log.Identificator;
                holder.lblDay.Text = tin.ToString("ddd").ToUpper();

                if (DateTime.TryParse(log.TimeOut, out tout))
                {
                    // An out time on the in day or later is shown as a time, in orange when
                    // CrossDay is set; e.g. in Mon 10:00 PM and out Tue 06:00 AM with CrossDay
                    // gives an orange 06:00 AM.
                    if (tout.Date >= tin.Date)
                    {
                        if (log.CrossDay)
                        {
                            holder.lblTimeOut.SetTextColor(Color.Rgb(251, 58, 3));
                        }

                        holder.lblTimeOut.Text = DateToString(tout);
                        holder.lblTimeOut.Tag = log.Identificator;
                    }
                    else
                    {
                        // An out date earlier than the in date shows the Open string when
                        // IdTimeOut is empty, else the parsed time.
                        holder.lblTimeOut.Tag = log.Identificator;

                        if (String.IsNullOrEmpty(log.IdTimeOut))
                            holder.lblTimeOut.Text = _context.GetText(Resource.String.Open);
                        else
                            holder.lblTimeOut.Text = DateToString(tout);
                    }
                }
                else
                {
                    // An unparseable out value is shown as its raw text.
                    holder.lblTimeOut.Tag = log.Identificator;
                    holder.lblTimeOut.Text = log.TimeOut;
                }
            }
            else
            {
                // When the in value cannot be parsed, both labels show the raw TimeIn text.
                holder.lblTimeIn.Tag = log.Identificator;
                holder.lblTimeIn.Text = log.TimeIn;
                holder.lblTimeOut.Text = log.TimeIn;
                holder.lblTimeOut.Tag = log.Identificator;
            }

            // The weekday is replaced by dashes when the in label holds the literal placeholder
            // text, when IdTimeIn is "newTimeIn", or when IdTimeIn is empty.
            if (holder.lblTimeIn.Text == "00:00 00" || log.IdTimeIn == "newTimeIn" || string.IsNullOrEmpty(log.IdTimeIn))
            {
                holder.lblDay.Text = "- - - - ";
            }

            // The delete icon's tag is set on each bind, so _LogToDelete gets the current record.
            holder.btnDelete.Tag = log.Identificator;
            view.ECSetBackgroundColor(position);

            return view;
        }

        public override int Count
        {
            get
            {
                return _logs.Count;
            }
        }

        public override TimeCardLogVM this[int index]
        {
            get
            {
                return _logs[index];
            }
        }

        /// <summary>
        /// 12-hour clock with designator, e.g. 14:05 gives 02:05 PM under an English culture.
        /// </summary>
        private string DateToString(DateTime time)
        {
            return time.ToString("hh:mm tt");
        }
    }
}
