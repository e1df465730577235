/*
 * Shows one absence request's details and lets the user approve or disapprove it through the web
 * client. OnCreateView fills each detail field from SelectedRequest and wires the two buttons.
 * Approve first checks the requested hours. A negative value either asks for confirmation or shows
 * a message and stops. Disapprove asks for a reason in a dialog. Both paths end in
 * SaveAbsenceToDB, which posts an AbsenceStatusVM and, on success, returns to the request list.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Support.V7.App;
using Selmevik.WebClient;
using PelriTra;

namespace DaltaRex.Fragments
{
    public class AbsenceRequestDetailsFragment : BaseFragment
    {
        Android.Views.View _view;
        /// <summary>
        /// Must be set before the view is created, because OnCreateView reads it without a null
        /// check.
        /// </summary>
        public PelriTra.AbsenceRequestListVM SelectedRequest { get; set; }
        Button btn_approve;
        Button btn_disapprove;

        public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container,Bundle savedInstanceState){
            base.OnCreateView (inflater, container, savedInstanceState);

            // Registers the request list as the screen that back navigation returns to from this
            // detail view.
            AddFragmentToGoBack (typeof(AbsenceRequestsFragment));
            _view= inflater.Inflate (Resource.Layout.AbsenceRequest_Details_Layout, null);

            // Each field falls back to "---" when its value is null or empty; for example, an
            // empty EmployeeName displays as "---".
            _view.FindViewById<TextView> (Resource.Id.txt_employeename_detail).Text= ((!String.IsNullOrEmpty(SelectedRequest.EmployeeName))?SelectedRequest.EmployeeName:"---");
            _view.FindViewById<TextView> (Resource.Id.txt_type_detail).Text= ((!String.IsNullOrEmpty(SelectedRequest.AbsenceType))?SelectedRequest.AbsenceType:"---");
            _view.FindViewById<TextView> (Resource.Id.txt_hperday_detail).Text= ((!String.IsNullOrEmpty(SelectedRequest.HoursPerDay))?SelectedRequest.HoursPerDay:"---");
            _view.FindViewById<TextView> (Resource.Id.txt_available_detail).Text= ((!String.IsNullOrEmpty(SelectedRequest.Hours_Available))?SelectedRequest.Hours_Available:"---");
            _view.FindViewById<TextView> (Resource.Id.txt_requested_dates_detail).Text= ((!String.IsNullOrEmpty(SelectedRequest.Dates))?SelectedRequest.Dates:"---");
            _view.FindViewById<TextView> (Resource.Id.txt_hrequested_detail).Text= ((!String.IsNullOrEmpty(SelectedRequest.Requested))?SelectedRequest.Requested:"---");
            _view.FindViewById<TextView> (Resource.Id.txt_reason_detail).Text= ((!String.IsNullOrEmpty(SelectedRequest.Reason))?SelectedRequest.Reason:"---");

            btn_approve = _view.FindViewById<Button>(Resource.Id.btn_approve);
            btn_disapprove = _view.FindViewById<Button>(Resource.Id.btn_disapprove);
            btn_approve.Click += Btn_approve_Click;
            btn_disapprove.Click += Btn_disapprove_Click;

            MyActivity.SupportActionBar.SetTitle (Resource.String.fragment_absence_request_detailed_title);
            return _view;
        }


        async void Btn_approve_Click (object sender, EventArgs e)
        {
            // Only a negative value opens a dialog; zero or positive hours are saved at once. For
            // example, -4.0 with AllowNegativeValues false shows the no-data message, and nothing
            // is posted.
            if (SelectedRequest.RealHoursToRequest < 0.0) {                 
                if (SelectedRequest.AllowNegativeValues){
                    ShowConfirmOption();
                } else {
                    ShowNoDataCanSend();
                }
                return;
            }
            await SaveAbsenceToDB (true, String.Empty);
        }

        private async Task SaveAbsenceToDB (Boolean isApproved, String message)
        {
            try
            {
                // Both the approved and the disapproved email subjects and templates are sent
                // every time, together with the IsApproved flag. Reason is empty for an approval
                // and holds the typed text for a disapproval.
                AbsenceStatusVM absenceBD = new AbsenceStatusVM()
                {
                    IDs = SelectedRequest.ID,
                    AbsenceIds=SelectedRequest.AbsenceIds,
                    Email_Subject_Approved = GetString(Resource.String.email_subject_approved),
                    Email_Approved_Template = GetString(Resource.String.email_approved_template),

                    Email_Subject_Disapproved = GetString(Resource.String.email_subject_disapproved),
                    Email_Disapproved_Template = GetString(Resource.String.email_disapproved_template),

                    IsApproved = isApproved,
                    Reason = message
                };                  
                // The loading indicator stays up through the post; the finally block below always
                // clears it, even after an exception.
                ShowLoading(true);
                // The list fragment is shown only when the post returns true. On false the user
                // stays on this screen, and the status message is shown in both cases.
                if (await MelroRia.Client.PostAbsencesRequestsApproveAsync(absenceBD))
                {
                    MyActivity.ShowFragment(new AbsenceRequestsFragment());
                }

                MyActivity.ShowStatusMessage();
            }
            catch (Exception ex) {
                // Exceptions are reported through ECExceptionManager instead of propagating out of
                // the async click handler.
                ECExceptionManager.ECPrintException(ex, this.Context);
            }finally {
                ShowLoading (false);
            }
        }
            
        void ShowConfirmOption ()
        {
            // Only a yes handler is supplied, so confirming saves the request as approved with an
            // empty reason, and declining just closes the dialog.
            ShowMessage(
                GetString (Resource.String.dialog_ok_negative_title),
                GetString (Resource.String.dialog_ok_negative_absence_message),
                null,async(sender, e)=>{
                    await SaveAbsenceToDB(true, String.Empty); 
                }, null, null);
        }

        void ShowNoDataCanSend()
        {
            this.ShowMessage(Resource.String.dialog_ok_negative_title, Resource.String.dialog_ok_zero_message);
        }


        void Btn_disapprove_Click (object sender, EventArgs e)
        {
            
            // A new EditText is made for each click. Its text is read when OK is pressed, so
            // whatever it holds then becomes the disapproval reason.
            EditText tex = new EditText (this.Context);
            ShowMessage (Resource.String.statu_disapprove_message, null, async (sender2, e2) => {
                await SaveAbsenceToDB (false, tex.Text);
            }, null, null, tex);
        }
    }
}
