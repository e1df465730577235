/*
 * Runs one timecard's approval workflow for a given user role, period and employee. UpdateTimecard
 * fetches the timecard through the web client and stores it. ShowButtonFor then decides which
 * review, approve, disapprove and undo actions fit the role, status, approval process and edit
 * permission. ChangeTimecardStatus posts the chosen status, working out the target itself on undo,
 * and stores the server's reply. A static flag records each successful fetch or change until
 * IsChagedStatusTimecard reads and clears it. HasOutOfShift and ShowButtonFor read timecard
 * directly, so one must be loaded first.
 */
using Selmevik.WebClient;
using PelriTra;
using System;
using System.Threading.Tasks;

namespace PelriTra
{
    public class TimecardController
    {
        /// <summary>
        /// None and CurrentPeriod share 0, so period 0 means the current period, and -1 means the
        /// last period.
        /// </summary>
        private enum ENTImecardPeriod
        {
            None = 0,
            CurrentPeriod = 0,
            LastPeriod = -1
        }

        /// <summary>
        /// Each button pairs an action with a role; ShowButtonFor requires the role named by the
        /// suffix.
        /// </summary>
        public enum ButtonType
        {
            btnReviewEmployee,
            btnApproveEmployee,
            btnDisapproveEmployee,
            btnUndoEmployee,

            btnReviewAdmin,
            btnApproveAdmin,
            btnDisapproveAdmin,
            btnUndoAdmin
        }

        public ENUserRole _enumUserRole;
        /// <summary>
        /// Static, so every controller instance shares this flag; each successful fetch or status
        /// change sets it.
        /// </summary>
        public static bool ChangedSatusTimecad = false;

        public TimecardByShisftsVM timecard { get; set; }
        public int _period { get; set; }
        public string _employeeID { get; set; }

        /// <summary>
        /// Read-and-clear: the first call after a change returns true, and later calls return false
        /// until the next change.
        /// </summary>
        public static bool IsChagedStatusTimecard()
        {
            bool statuschange = ChangedSatusTimecad;
            ChangedSatusTimecad = false;
            return statuschange;
        }


        /// <summary>
        /// Forwards to the loaded timecard and throws if none is loaded.
        /// </summary>
        public bool HasOutOfShift
        {
            get {
                return timecard.HasOutOfShift;
            }
        }

        /// <summary>
        /// One evaluator is reused by every ShowButtonFor call; each case ends in Evalue, which
        /// clears the conditions so they do not carry into the next check.
        /// </summary>
        readonly RuleEvaluator _ruleEvaluator = new RuleEvaluator();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userRole"></param>
        /// <param name="period"></param>
        public TimecardController(ENUserRole userRole, int period, string employeeId)
        {
            // The constructor only stores these values; no timecard exists until UpdateTimecard
            // succeeds.
            _enumUserRole = userRole;
            _period = period;
            _employeeID = employeeId;
        }

        /// <summary>
        /// Updates title with time range
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public string UpdateTitle(string title)
        {
            // Without a timecard the given title comes back unchanged; otherwise it is replaced
            // entirely by the start and end, each as an abbreviated month and a two-digit day in
            // the current culture.
            if (timecard != null)
            {
                string start = Converters.FromMls1970(timecard.StartTimeFrom1970).ToString("MMM dd");
                string end = Converters.FromMls1970(timecard.EndTimeFrom1970).ToString("MMM dd");
                title = string.Format("{0} - {1}", start, end);
            }
            return title;
        }


        /// <summary>
        /// Validates if the current timecard is null
        /// </summary>
        /// <returns></returns>
        public bool TimecardIsNull()
        {
            return timecard == null;
        }

        /// <summary>
        /// Validates if the current period is valid
        /// </summary>
        /// <returns></returns>
        public bool isValidPeriod()
        {
            // Only 0 and -1 pass, so _period -2 or 1 is invalid.
            return (_period == (int)ENTImecardPeriod.CurrentPeriod
                    || _period == (int)ENTImecardPeriod.LastPeriod);
        }

        /// <summary>
        /// Validates if the current timecard has any options, Whether null or invalid or no optins
        /// </summary>
        /// <returns></returns>
        public bool CanShowOptions()
        {
            // Short-circuits on a null timecard before reading its approval process; a process of
            // None also hides the options.
            return 
                !TimecardIsNull() 
                && isValidPeriod() 
                && timecard.EnumTimecardApprovalProcess != ENTimecardApprovalProcess.None;
            
        }

        /// <summary>
        /// Update the current timecard
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateTimecard()
        {
            var gotDetailedTimecard = await MelroRia.Client
                                                       .GetDetailedTimecardAsync(_period, _employeeID);
            // A null reply leaves any earlier timecard in place, leaves the flag unset, and
            // returns false.
            if (gotDetailedTimecard != null)
            {
                timecard = gotDetailedTimecard;
                ChangedSatusTimecad = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates the new Timecard status to set in undo operation
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        int calculateStatusUndo(int status)
        {
            // Status enters as None on undo, and each matching if overwrites it in order; if none
            // matches, None is returned and posted. For example, an employee undoing
            // DisapprovedByEmployee with edit permission Yes gets Pending.
            if (_enumUserRole == ENUserRole.Employee)
            {
                if (timecard.Status == (int)ENTimecardStatus.ApprovedByManager
                || timecard.Status == (int)ENTimecardStatus.DisapprovedByManager)
                {
                    status = (int)ENTimecardStatus.Reviewed;
                }

                if (timecard.Status == (int)ENTimecardStatus.Reviewed
                    && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.Yes)
                {
                    status = (int)ENTimecardStatus.Pending;
                }
                if (timecard.Status == (int)ENTimecardStatus.DisapprovedByEmployee
                    && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.Yes)
                {
                    status = (int)ENTimecardStatus.Pending;
                }
                if ((timecard.Status == (int)ENTimecardStatus.ApprovedByEmployee
                    || timecard.Status == (int)ENTimecardStatus.DisapprovedByEmployee)
                    && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No)
                {
                    // Without edit permission the manager reviewed the timecard, so undoing the
                    // employee's decision returns it to Reviewed.
                    status = (int)ENTimecardStatus.Reviewed;
                }
            }

            else if (_enumUserRole == ENUserRole.Admin)
            {
                // As admin: with permission Yes, an employee decision rolls back to Reviewed; with
                // No, Reviewed and employee decisions go to Pending.
                if (timecard.Status == (int)ENTimecardStatus.ApprovedByEmployee
                   || timecard.Status == (int)ENTimecardStatus.DisapprovedByEmployee)
                {
                    if (timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.Yes)
                    {
                        status = (int)ENTimecardStatus.Reviewed;
                    }
                }

                if (timecard.Status == (int)ENTimecardStatus.Reviewed
                    && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No)
                {
                    status = (int)ENTimecardStatus.Pending;
                }

                if ((timecard.Status == (int)ENTimecardStatus.ApprovedByEmployee
                    || timecard.Status == (int)ENTimecardStatus.DisapprovedByEmployee)
                    && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No)
                {
                    status = (int)ENTimecardStatus.Pending;
                }

                // Manager decisions go to Pending only without edit permission; with permission
                // Yes no case matches, and status stays as passed in.
                if (timecard.Status == (int)ENTimecardStatus.ApprovedByManager
                    || timecard.Status == (int)ENTimecardStatus.DisapprovedByManager)
                {
                    if (timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No)
                    {
                        status = (int)ENTimecardStatus.Pending;
                    }
                }
            }

            return status;
        }
        /// <summary>
        /// Change the current status for the current timecard
        /// </summary>
        /// <param name="status"></param>
        /// <param name="notes"></param>
        /// <returns></returns>
        public async Task<bool> ChangeTimecardStatus(int status, string notes)
        {
            // Without a loaded timecard nothing is posted and the call fails.
            if (timecard == null)
            {
                return false;
            }
            //if undo operation then calculate the correct status
            if (status == (int)ENTimecardStatus.None)
            {
                status = calculateStatusUndo(status);
            }
            // The period is named by the stored timecard's start and end times, so the loaded
            // timecard decides which period changes; the role and employee id go with it.
            TimecardByShisftsVM gotDetailedTimecard = await MelroRia.Client.PostChangeTimecardStatusAsync(timecard.StartTimeFrom1970, timecard.EndTimeFrom1970, status, notes, _enumUserRole, _employeeID);
            // A successful reply replaces the stored timecard and sets the shared flag; a null
            // reply keeps the old one.
            if (gotDetailedTimecard != null)
            {
                timecard = gotDetailedTimecard;
                ChangedSatusTimecad = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each case chains conditions into the shared evaluator and returns Evalue, which also
        /// clears it.
        /// </summary>
        public bool ShowButtonFor(ButtonType buttonType)
        {
            switch (buttonType)
            {
                case ButtonType.btnReviewEmployee:
                    // An employee may review a Pending timecard only with edit permission and a
                    // Manager or Manager_Employee process.
                    _ruleEvaluator
                        .And(_enumUserRole == ENUserRole.Employee)
                        .And(timecard.EnumTimercadStatus == ENTimecardStatus.Pending)
                        .And(timecard.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager_Employee
                        || timecard.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager)
                        .And(timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.Yes);
                    return _ruleEvaluator.Evalue();

                case ButtonType.btnApproveEmployee:
                    // Approve and disapprove for employees use identical rules: Reviewed,
                    // Manager_Employee, and no edit permission.
                    _ruleEvaluator
                        .And(_enumUserRole == ENUserRole.Employee)
                        .And(timecard.EnumTimercadStatus == ENTimecardStatus.Reviewed)
                        .And(timecard.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager_Employee)
                        .And(timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No);
                    return _ruleEvaluator.Evalue();

                case ButtonType.btnDisapproveEmployee:
                    _ruleEvaluator
                        .And(_enumUserRole == ENUserRole.Employee)
                        .And(timecard.EnumTimercadStatus == ENTimecardStatus.Reviewed)
                        .And(timecard.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager_Employee)
                        .And(timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No);
                    return _ruleEvaluator.Evalue();
                case ButtonType.btnUndoEmployee:
                    // The parentheses around DisapprovedByEmployee alone do not change the
                    // grouping, because && binds tighter than ||; that last case still needs
                    // permission No.
                    _ruleEvaluator
                        .And(_enumUserRole == ENUserRole.Employee)
                        .And(((timecard.EnumTimercadStatus == ENTimecardStatus.Reviewed
                                && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.Yes)
                                || (timecard.EnumTimercadStatus == ENTimecardStatus.DisapprovedByManager
                                   && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.Yes)
                                || (timecard.EnumTimercadStatus == ENTimecardStatus.ApprovedByEmployee
                                    && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No)
                                || (timecard.EnumTimercadStatus == ENTimecardStatus.DisapprovedByEmployee)
                                  && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No));
                    return _ruleEvaluator.Evalue();

                case ButtonType.btnReviewAdmin:
                    // An admin may review only a Pending timecard without employee edit permission
                    // under Manager_Employee.
                    _ruleEvaluator
                        .And(_enumUserRole == ENUserRole.Admin)
                        .And((timecard.EnumTimercadStatus == ENTimecardStatus.Pending
                            && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No))
                        .And(timecard.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager_Employee);

                    return _ruleEvaluator.Evalue();

                case ButtonType.btnApproveAdmin:
                    // The second condition is either Reviewed, ApprovedByEmployee or
                    // DisapprovedByEmployee, or Pending under the Manager process without edit
                    // permission; so Pending under Manager_Employee hides Approve.
                    _ruleEvaluator
                        .And(_enumUserRole == ENUserRole.Admin)
                        .And((timecard.EnumTimercadStatus == ENTimecardStatus.Reviewed
                                || timecard.EnumTimercadStatus == ENTimecardStatus.ApprovedByEmployee
                                || timecard.EnumTimercadStatus == ENTimecardStatus.DisapprovedByEmployee)
                               || (timecard.EnumTimercadStatus == ENTimecardStatus.Pending
                                    && timecard.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager
                                    && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No));
                    return _ruleEvaluator.Evalue();

                case ButtonType.btnDisapproveAdmin:
                    // An admin may disapprove only a Reviewed timecard where the employee has edit
                    // permission.
                    _ruleEvaluator
                        .And(_enumUserRole == ENUserRole.Admin)
                        .And((timecard.EnumTimercadStatus == ENTimecardStatus.Reviewed
                            && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.Yes));
                    return _ruleEvaluator.Evalue();

                case ButtonType.btnUndoAdmin:
                    // Reviewed needs permission No, but the employee decisions, ApprovedByManager
                    // and DisapprovedByManager show Undo regardless of permission.
                    _ruleEvaluator
                        .And(_enumUserRole == ENUserRole.Admin)
                        .And((timecard.EnumTimercadStatus == ENTimecardStatus.Reviewed
                             && timecard.EnumUserEditTimecardPermition == ENUserEditTimecardPermition.No)
                            || (timecard.EnumTimercadStatus == ENTimecardStatus.ApprovedByEmployee
                                || timecard.EnumTimercadStatus == ENTimecardStatus.DisapprovedByEmployee
                                || timecard.EnumTimercadStatus == ENTimecardStatus.ApprovedByManager)
                            || timecard.EnumTimercadStatus == ENTimecardStatus.DisapprovedByManager);

                    return _ruleEvaluator.Evalue();

                default:
                    // Any other button value is shown by default.
                    return true;
            }
        }
    }
}
