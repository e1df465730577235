/*
 * Runs the travel time punch screen: a button that must be held to clock in or out, a job code
 * picker, a clock and punch reminders. LoadData fetches the current state from the server into
 * Info, which the button colour, the job selection and the clock all read. TimeUpdater then moves
 * the shown time forward once a minute on a timer. A long press runs HoldToPunch and, when the
 * hold completes, SendPunchToServer, which gets a position, posts the punch and may ask the user
 * to pick a geolocation before sending it again. Reminders are set as alarms through
 * PunchReminderTravelTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using PelriTra;
using Android.Support.V4.App;

using System.Timers;
using System.Threading.Tasks;
using System.Threading;
using Timer = System.Timers.Timer;

namespace DaltaRex.Fragments
{
    public class TravelTimeFragment : BaseFragment
    {
        Button btnClockInOut;
        Button btnSelectJobCode;
        TextView tbTime;
        TextView lblDate;
        TextView lblLastPunch;
        TextView lblAMPM;

        ProgressBar pbBtnCIOPressed;

        private Timer timer;
        /// <summary>
        /// State loaded from the server. It is replaced on every LoadData, so a job picked by the
        /// user has to be put back afterwards.
        /// </summary>
        ClockInOutInfo Info;

		/// <summary>
		/// When the clock last ticked, used to correct each tick for timer drift.
		/// </summary>
		DateTime lastTime;

        /// <summary>
        /// Set when the user picks a job. OnResume puts tempJob back into the freshly loaded Info
        /// and then clears the flag.
        /// </summary>
        bool jobCodeUpdated;
        JobCodeStruct tempJob;

        View layout_clocking_out;
        View _view;

        /// <summary>
        /// Created by GetCountDownPickerView and read by the accept button of the custom reminder
        /// dialog.
        /// </summary>
        NumberPicker nupHours, nupMinutes;

        private int idGeolocationSelected { get; set; }

        /// <summary>
        /// Unit factors: one hour is 3,600,000 ms and one minute is 60,000 ms.
        /// </summary>
        const int HOURS_TO_MILISECONDS = 60 * 60 * 1000;
        const int MINUTES_TO_MILISECONDS = 60 * 1000;
        const int SECONDS_TO_MILISECONDS = 1000;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            base.OnCreateView(inflater, container, savedInstanceState);
            this.jobCodeUpdated = false;

            this._view = inflater.Inflate(Resource.Layout.fragment_travel_time, null);

            this.btnClockInOut = this._view.FindViewById<Button>(Resource.Id.btnClockInOut);
            this.btnSelectJobCode = this._view.FindViewById<Button>(Resource.Id.btnSelectJobCodeTravelTime);

            this.tbTime = this._view.FindViewById<TextView>(Resource.Id.lblTimeTravelTime);
            this.lblDate = this._view.FindViewById<TextView>(Resource.Id.lblDateTravelTime);
            this.lblAMPM = this._view.FindViewById<TextView>(Resource.Id.lblAMPM);
            this.lblLastPunch = this._view.FindViewById<TextView>(Resource.Id.lblLastPunchLogTravelTime);

            this.pbBtnCIOPressed = this._view.FindViewById<ProgressBar>(Resource.Id.pbBtnCIOPressed);
            this.layout_clocking_out = this._view.FindViewById(Resource.Id.TravelTimeMainLayout);
            this.layout_clocking_out.Click += Layout_clocking_out_Click;

            this.pbBtnCIOPressed.Visibility = ViewStates.Invisible;

            this.MyActivity.SupportActionBar.SetTitle(Resource.String.TravelTimeTitle);

            // A short tap only explains that the button must be held; the punch itself starts from
            // LongClick.
            this.btnClockInOut.Click += delegate
            {
                this.ShowExplainingMessage();
            };

            this.btnClockInOut.LongClick += this.btnClockInOut_LongClick;
            this.btnSelectJobCode.Click += this.btnSelectJobCode_Click;
            // The main layout stays hidden until OnResume has loaded data and found no mock
            // location.
            this.layout_clocking_out.Visibility = ViewStates.Gone;

            this.SetHasOptionsMenu(true);

            return this._view;
        }

        void Layout_clocking_out_Click(object sender, EventArgs e)
        {
            this.HideKeyBoard();
        }

        private async void btnClockInOut_LongClick(object sender, View.LongClickEventArgs e)
        {
            try
            {
                var sendertmp = sender as Button;
                if (sendertmp != null)
                {
                    // Only a hold that fills the progress bar sends the punch; releasing earlier
                    // shows the same hint as a short tap.
                    var result = await this.HoldToPunch(sendertmp);

                    if (result)
                    {
                        await this.SendPunchToServer(sender);
                    }
                    else
                    {
                        this.ShowExplainingMessage();
                    }
                }
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, Context);
            }

        }

        private async Task<bool> HoldToPunch(Button sender)
        {
            this.pbBtnCIOPressed.Progress = 0;
            // count is the held time in ms, and progress is count / 20. Each 200 ms step therefore
            // adds 10, and 2,000 ms reach 100, which ends the loop. After 5 steps count is 1,000
            // and progress is 50.
            var count = 0;

            this.pbBtnCIOPressed.Visibility = ViewStates.Visible;
            // The loop runs off the UI thread so it can sleep, and each progress update is posted
            // back to the bar.
            await Task.Run(() =>
            {
                while (sender.Pressed && (count / 20) < 100)
                {
                    count += 200;
                    this.pbBtnCIOPressed.Post(() =>
                    {
                        this.pbBtnCIOPressed.Progress = count / 20;

                    });


                    Thread.Sleep(200);
                }

            });
            this.pbBtnCIOPressed.Visibility = ViewStates.Gone;

            // Success is judged by the bar itself: releasing the button before 100 leaves the bar
            // lower and returns false.
            return this.pbBtnCIOPressed.Progress == 100;
        }

        private async Task SendPunchToServer(object sender)
        {
            try
            {
                // A user who must punch with a photo takes it first; the next hold sends it.
                if (Globals.LoggedInUserData.PunchRequiereUserPicture && Utilities.PunchUserPicture == null)
                {
                    this.MyActivity.ShowFragment(new Camera2BasicFragment());
                    return;
                }

                // A punch needs Info for the job list and for the in or out state.
                if (this.Info == null)
                {
                    await this.LoadData();
                }

                // IsAdded is checked after each await, since the fragment may have closed while
                // waiting and the remaining steps touch its activity and views.
                if (!IsAdded) return;//the fragment are closed

                string note = string.Empty;

                var punch = new Punch();
                GeolocationContainer GeolocationFromServer = null;
                // The button is disabled during the punch. It is enabled again only by LoadData,
                // according to the job count, or by picking a job.
                this.btnClockInOut.Enabled = false;
                this.ShowLoading(true);

                long resp = -1;

                // A job is missing only when jobs exist and none with a code is selected. With no
                // jobs, the punch may go ahead without one.
                bool jobMissing = (this.Info.Jobs.Count > 0 && (this.Info.SelectedJobCode == null || string.IsNullOrEmpty(this.Info.SelectedJobCode.Code)));

                // Nothing is sent without a position or while a job is missing; resp then stays -1
                // and the checks below pick the message.
                bool gpRequest = await this.MyActivity.GetPositionAsync(30000);

                if (!IsAdded) return;//the fragment are closed

                if (gpRequest && !jobMissing)
                {
                    punch.DeviceID = MyActivity.GetDeviceID();
                    punch.Latitude = MyActivity.latitude;
                    punch.Longitude = MyActivity.longitude;
                    punch.Altitude = MyActivity.altitude;
                    punch.ProjectId = -1;
                    punch.JobCode = (this.Info.SelectedJobCode != null) ? this.Info.SelectedJobCode.Code : string.Empty;
                    punch.Address = MyActivity.getReverseGeoLocation(MyActivity.latitude, MyActivity.longitude);
                    punch.ForJobTransfer = this.Info.IsTransfer;
                    punch.GeolocationID = 0;
                    punch.Note = note;
                    punch.IsIn = this.Info.IsIn;
                    // Each photo goes with one punch only.
                    punch.UserPicture = Utilities.PunchUserPicture;
                    Utilities.PunchUserPicture = null;

                    GeolocationFromServer = await Selmevik.WebClient.MelroRia.Client.PostSendPunchAsync(punch);

                    if (!IsAdded) return;//the fragment are closed

                    if (GeolocationFromServer != null)
                    {
                        // A restricted location rejects the punch with a snackbar and skips all
                        // later messages.
                        if (GeolocationFromServer.HasPunchRestrictions)
                        {
                            MyActivity.ShowMessageSnackbarError(Resource.String.geopunch_denied_location);
                            return;
                        }

                        resp = GeolocationFromServer.LogTime;
                        MyActivity.ShowStatusMessage();
                        // After an accepted punch, the reminder choice is offered if the reminder
                        // preference is on and Utilities.IsOkRequest holds.
                        if (this._preference.GetBoolean("pref_key_is_punch_reminder") && Utilities.IsOkRequest)
                        {
                            this.ShowSelectTimeReminder();
                        }

                    }

                }

                if (PelriTra.Utilities.PunchOutOfRange)
                {
                    this.ShowMessage(Resource.String.punch_outside_location, Resource.String.punch_outside_location_help);
                    return;
                }

                if (jobMissing)
                {
                    this.ShowMessage(this.GetString(Resource.String.punchJobTitle), this.GetString(Resource.String.punchMessageNoJobMessage));
                    return;
                }

                // A log time of 0 makes the user choose one of the geolocations the server
                // returned, and the punch is then sent again with that id. resp stays -1 when
                // nothing was posted or the server replied null.
                if (resp == 0)
                {
                    this.showListGeolocation(punch, GeolocationFromServer != null ? GeolocationFromServer.GeolocationList : null);
                    return;
                }
                else if (resp > 0) //OK
                {
                    // Reloading picks up the new in or out state and the last punch time.
                    await this.LoadData();
                }
                else
                {
                    // Without a reply, a recorded error type takes precedence; otherwise a failed
                    // position request gets its own message.
                    if (Utilities.ErrorOcurred != ErrorTypes.None)
                    {
                        this.MyActivity.ShowMessageByErrorType(Utilities.ErrorOcurred);
                        return;
                    }


                    if (!gpRequest)
                    {
                        this.ShowMessage(this.GetString(Resource.String.error_loading_locations), this.GetString(Resource.String.error_loading_locations_help));
                    }
                }
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, Context);
            }
            finally
            {
                // Runs on every return path, including the early ones above.
                this.ShowLoading(false);
                this.HideKeyBoard();
            }
        }

        private void showListGeolocation(Punch punch, List<GeolocationVM> list)
        {
            // Dialog items are the geolocation names in list order, so the tapped index selects
            // the matching id.
            this.ShowMessage(Resource.String.punchMessageFieldRequired, list.Select(x => x.Name).ToArray(),
                async (send, ev) =>
                {
                    punch.GeolocationID = list[ev.Which].Id;
                    await this.SaveSelectedGeolocation(punch);
                });
        }

        /// <summary>
        /// Sends the same punch object again, with its photo and all other fields, now carrying the
        /// chosen GeolocationID. A positive log time reloads the screen state.
        /// </summary>
        public async Task SaveSelectedGeolocation(Punch punch)
        {
            try
            {
                var resp = await Selmevik.WebClient.MelroRia.Client.PostSendPunchAsync(punch);

                if (resp.LogTime > 0)
                {
                    await this.LoadData();
                }

                this.MyActivity.ShowStatusMessage();
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, Context, "ClockingOut Fragment Punching");
            }
        }

        private async Task LoadData()
        {
            try
            {
                this.ShowLoading(true);
                this.Info = await Selmevik.WebClient.MelroRia.Client.GetClockInOutInitalInfoTravelTimeAsync();

                if (this.Info != null)
                {
                    // A single job is selected automatically, so the picker is hidden and the
                    // punch does not count as missing a job.
                    if (1 == this.Info.Jobs.Count)
                    {
                        this.Info.SelectedJobCode = this.Info.Jobs.First();
                    }

                    var jobCode = (this.Info.SelectedJobCode != null) ? string.Format("[{0}] {1}", this.Info.SelectedJobCode.Code, this.Info.SelectedJobCode.Description) : this.GetString(Resource.String.travelTimeJobDescription);
                    this.btnSelectJobCode.Text = jobCode;

                    this.PaintClockInOutButton();
                    // With no jobs the button stays disabled, and the picker is shown only when
                    // there is more than one job to choose from.
                    this.btnClockInOut.Enabled = this.Info.Jobs.Count > 0;
                    this.btnSelectJobCode.Visibility = (this.Info.Jobs.Count > 1) ? ViewStates.Visible : ViewStates.Gone;

                    DateTime lastPunchStamp = DateTime.MinValue;

                    // Both times are milliseconds since the Unix epoch in UTC. The label says
                    // today when the dates match, and yesterday when the last punch plus one day
                    // has the server's date; for example, a punch at 23:30 and a server time of
                    // 08:00 the next day gives yesterday. Any older punch shows its short date.
                    if (this.Info.LastPunchMls1970 != 0)
                    {
                        lastPunchStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(this.Info.LastPunchMls1970);

                        var baseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(this.Info.TimeMls1970);

                        var strDate = lastPunchStamp.Date == baseDate.Date ? this.GetString(Resource.String.blockSingleTimeToday) :
                            (lastPunchStamp.AddDays(1.0D).Date == baseDate.Date ? this.GetString(Resource.String.blockSingleTimeYesterday) :
                            lastPunchStamp.ToShortDateString());

                        // Times use the 12-hour hh:mm format with the AM or PM designator.
                        strDate += " " + lastPunchStamp.ToString("hh:mm tt");

                        this.lblLastPunch.Post(() =>
                        {
                            lblLastPunch.Text = this.GetString(Resource.String.lastPunchLabel) + ": " + strDate;
                        });
                    }

                    var baseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(this.Info.TimeMls1970);

                    this.lblDate.Text = baseTime.ToLongDateString();
                    this.tbTime.Text = baseTime.ToString("hh:mm");
                    this.lblAMPM.Text = baseTime.ToString("tt");

                    // When Info is present, the clock starts from the server's time rather than
                    // the device's.
                    this.TimeUpdater(baseTime);
                }
                else
                {
                    //there is a bad unclose sesion or acount locked
                    if (Utilities.ErrorOcurred != PelriTra.ErrorTypes.None)
                        ((BaseActivity)Activity).ShowMessageByErrorType(PelriTra.Utilities.ErrorOcurred);

                    // Without Info, the device clock is shown and advanced instead.
                    this.lblDate.Text = DateTime.Now.ToLongDateString();
                    this.tbTime.Text = DateTime.Now.ToString("hh:mm");
                    this.lblAMPM.Text = DateTime.Now.ToString("tt");

                    this.TimeUpdater(DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, Context, "ClockingOut Fragment LoadingData");
            }
            finally
            {
                this.ShowLoading(false);
            }
        }

        private void ShowExplainingMessage()
        {
            this.MyActivity.ShowMessageSnackbar(GetString(Resource.String.clockinginout_tap_explaining));
        }

        void TimeUpdater(DateTime baseTime)
        {
            // Stopping the previous timer keeps a single timer updating the labels after repeated
            // LoadData calls.
            if (this.timer != null)
            {
                this.timer.Stop();
            }


            // DateTime.Now.Millisecond is 0 to 999, so the first tick comes 59,001 to 60,000 ms
            // from now; later ticks use a full minute.
            this.timer = new Timer(MINUTES_TO_MILISECONDS - DateTime.Now.Millisecond);
            this.lastTime = DateTime.Now;

            this.timer.Elapsed += delegate(object o, ElapsedEventArgs e)
            {
                this.timer.Interval = MINUTES_TO_MILISECONDS;//60 sec
                // Each tick moves the captured server-based time forward by one minute, corrected by
                // how far the tick came from a minute after the last one.
                baseTime = baseTime.AddMinutes(1);
                // The net effect is that baseTime advances by the real time elapsed. A tick 60,150
                // ms after the last one adds one minute and then 150 ms. The first tick, at about
                // 59,500 ms, adds one minute and then subtracts 500 ms.
                var ms = (DateTime.Now - lastTime).TotalMilliseconds - MINUTES_TO_MILISECONDS;
                baseTime = baseTime.AddMilliseconds(ms);
                this.lastTime = DateTime.Now;

                // Elapsed fires on a thread pool thread, so the label updates are sent to the UI
                // thread.
                this.MyActivity.RunOnUiThread(() =>
                {
                    this.lblDate.Post(() =>
                    {
                        this.lblDate.Text = baseTime.ToLongDateString();
                    });

                    this.tbTime.Post(() =>
                    {
                        this.tbTime.Text = baseTime.ToString("hh:mm");
                    });

                    this.lblAMPM.Post(() =>
                    {
                        this.lblAMPM.Text = baseTime.ToString("tt");
                    });

                });
            };

            this.timer.Start();
        }

        void btnSelectJobCode_Click(object sender, EventArgs e)
        {
            try
            {
                // With no Info or no jobs, the tap does nothing.
                if (this.Info != null)
                {
                    var arrString = new string[0];

                    if (this.Info.Jobs.Count > 0)
                    {
                        arrString = this.Info.Jobs.Select(x => x.Description).ToArray();

                        this.ShowMessage(Resource.String.travelTimeJobDescription, arrString, new EventHandler<DialogClickEventArgs>((send, ev) =>
                        {
                            // The pick is also kept in tempJob, so OnResume can restore it after
                            // LoadData replaces Info. Picking any job enables the punch button.
                            this.tempJob = this.Info.Jobs[ev.Which];
                            this.Info.SelectedJobCode = this.tempJob;

                            var jobCode = (this.Info.SelectedJobCode != null) ? string.Format("[{0}] {1}", this.Info.SelectedJobCode.Code, this.Info.SelectedJobCode.Description) : this.GetString(Resource.String.travelTimeJobDescription);
                            this.btnSelectJobCode.Text = jobCode;

                            this.jobCodeUpdated = true;
                            this.btnClockInOut.Enabled = true;

                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, Context);
            }
        }

        /// <summary>
        /// Stopping the timer keeps the labels from updating while the fragment is paused; OnResume
        /// starts a new timer through LoadData.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            if (this.timer != null)
            {
                this.timer.Stop();
            }
        }

        public override async void OnResume()
        {
            base.OnResume();
            try
            {
                // While mock locations are enabled, the whole view is hidden and no data loads.
                if (!this.MyActivity.IsMockLocationEnable())
                {
                    this._view.Visibility = ViewStates.Visible;

                    await this.LoadData();

                    if (this.jobCodeUpdated && this.Info != null)
                    {
                        this.Info.SelectedJobCode = this.tempJob;
                        var jobCode = (this.Info.SelectedJobCode != null) ? string.Format("[{0}] {1}", this.Info.SelectedJobCode.Code, this.Info.SelectedJobCode.Description) : this.GetString(Resource.String.travelTimeJobDescription);
                        this.btnSelectJobCode.Text = jobCode;
                    }
                    // Cleared even when Info failed to load, so in that case the picked job is
                    // dropped.
                    this.jobCodeUpdated = false;

                    this.layout_clocking_out.Visibility = ViewStates.Visible;


                }
                else
                {
                    this._view.Visibility = ViewStates.Gone;

                }
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, Context);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            HideKeyBoard();
            if (this.timer != null)
            {
                this.timer.Stop();
            }
        }

        private void PaintClockInOutButton()
        {
            // When Info.IsIn is set, the button gets the out background and the punch-out text;
            // otherwise it gets the in ones. Posting to the button lets this run from any thread.
            if (this.Info.IsIn)
            {
                this.btnClockInOut.Post(() =>
                {
                    this.btnClockInOut.SetBackgroundResource(Resource.Drawable.round_button_out);
                });
                this.btnClockInOut.Post(() =>
                {
                    this.btnClockInOut.Text = this.GetString(Resource.String.punchOutIDMessage);
                });
            }
            else
            {
                this.btnClockInOut.Post(() =>
                {
                    this.btnClockInOut.SetBackgroundResource(Resource.Drawable.round_button_in);
                });
                this.btnClockInOut.Post(() =>
                {
                    this.btnClockInOut.Text = this.GetString(Resource.String.punchInIDMessage);

                });
            }
        }

        #region OptionsMenu
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // The reminder menu replaces the menu only when the reminder preference is on.
            if (this._preference.GetBoolean("pref_key_is_punch_reminder"))
            {
                menu.Clear();
                inflater.Inflate(Resource.Menu.travel_time_menu, menu);
            }
            base.OnCreateOptionsMenu(menu, inflater);
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_show_punch_reminder)
            {
                this.ShowSelectTimeReminder();
            }
            return base.OnOptionsItemSelected(item);
        }

        private void ShowSelectTimeReminder()
        {
            var hour = this.GetString(Resource.String.txtHour);
            var hours = this.GetString(Resource.String.Hours);
            string[] arrString = new string[4];
            arrString[0] = string.Format("15 {0}", hour);
            arrString[1] = string.Format("30 {0}", hour);
            arrString[2] = string.Format("1 {0}", hours);
            arrString[3] = this.GetString(Resource.String.punchCustom);


            // Values are minutes, matched to the four items by index. The -1 of the custom item
            // gives a negative period, which opens the picker instead. For example, the second
            // item gives 30 × 60,000 = 1,800,000 ms.
            long[] valueReminderList = new long[4] { 15, 30, 60, -1 };

            this.ShowMessage(Resource.String.punchTimeReminder, arrString,
                (send, ev) =>
                {

                    var minutes = valueReminderList[ev.Which];
                    var mls = minutes * MINUTES_TO_MILISECONDS;

                    if (mls > 0)
                    {
                        var ptr = new PunchReminderTravelTime(MyActivity);

                        ptr.ConfigureAlarm(mls);

                        this.ShowMessageSnackbar(Resource.String.snackbar_reminder_programmed);
                    }
                    else
                    {
                        this.ShowCountDownPickerSelector();
                    }
                });
        }

        private void ShowCountDownPickerSelector()
        {
            var inflater = this.MyActivity.LayoutInflater;

            var view = this.GetCountDownPickerView(inflater);

            AlertDialog.Builder builder = new AlertDialog.Builder(this.MyActivity);
            builder.SetTitle(this.GetString(Resource.String.punchTimeReminder));

            var aceptarString = this.GetString(Resource.String.punchMessageAccept);
            builder.SetPositiveButton(aceptarString, (sender, e) =>
            {

                // The picked values are saved so the picker opens with them next time. For
                // example, 1 hour 30 minutes gives 3,600,000 + 1,800,000 = 5,400,000 ms, while 0
                // and 0 sets no alarm.
                var hours = nupHours.Value;
                var minutes = nupMinutes.Value;

                this._preference.PutInt("pref_key_is_punch_reminder_ours", hours);
                this._preference.PutInt("pref_key_is_punch_reminder_minutes", minutes);

                hours = hours * HOURS_TO_MILISECONDS;
                minutes = minutes * MINUTES_TO_MILISECONDS;

                var period = hours + minutes;

                if (period != 0)
                {
                    var ptr = new PunchReminderTravelTime(MyActivity);

                    ptr.ConfigureAlarm(period);

                    this.ShowMessageSnackbar(Resource.String.snackbar_reminder_programmed);
                }

            });
            builder.SetView(view);

            string cancelarString = this.GetString(Resource.String.cancelID);
            builder.SetNegativeButton(cancelarString, (sender, e) =>
            {


            });


            AlertDialog dialog = builder.Create();
            // The message view is looked up after Show is requested; when it is found, its text is
            // centred.
            this.MyActivity.RunOnUiThread(dialog.Show);

            var txtView = (TextView)dialog.FindViewById(global::Android.Resource.Id.Message);
            if (txtView != null)
            {
                txtView.Gravity = GravityFlags.Center;
            }

        }

        private View GetCountDownPickerView(LayoutInflater inflater)
        {
            var countDownView = inflater.Inflate(Resource.Layout.countDown_dialog, null);

            this.nupHours = countDownView.FindViewById<NumberPicker>(Resource.Id.nupHours);
            // Blocking descendant focus keeps each picker's inner text field from taking focus, so
            // values are chosen by scrolling.
            this.nupHours.DescendantFocusability = DescendantFocusability.BlockDescendants;
            this.nupHours.MinValue = 0;
            // Hours run 0 to 23 and minutes 0 to 60. The largest choice, 23 hours 60 minutes, is
            // 86,400,000 ms and fits in an int.
            this.nupHours.MaxValue = 23;

            // Starts from the values last accepted in the custom dialog.
            this.nupHours.Value = this._preference.GetInt("pref_key_is_punch_reminder_ours");

            this.nupMinutes = countDownView.FindViewById<NumberPicker>(Resource.Id.nupMinutes);
            this.nupMinutes.DescendantFocusability = DescendantFocusability.BlockDescendants;
            this.nupMinutes.MinValue = 0;
            this.nupMinutes.MaxValue = 60;
            this.nupMinutes.Value = this._preference.GetInt("pref_key_is_punch_reminder_minutes");

            return countDownView;
        }
        #endregion

    }
}
