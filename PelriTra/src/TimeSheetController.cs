/*
 * Drives the timesheet approval screen for one employee and pay period. It holds the loaded
 * timesheet, chooses which review, approve, disapprove and undo buttons to show for the current
 * role and status, and posts status changes to the server. The caller constructs it with a role, a
 * period offset and an employee id, then assigns _timeSheetContainer and the email templates
 * before calling the other methods. A successful refresh or status post sets
 * TimecardController.ChangedSatusTimecad. IsChagedStatusTimecard reads and clears this class's own
 * static flag.
 */
using Selmevik.WebClient;
using System;
using System.Threading.Tasks;
using System.Net.Http;


namespace PelriTra
{
    public class TimeSheetController
    {
        /// <summary>
        /// Fixed at construction; it selects both the undo mapping and the set of button rules that
        /// apply.
        /// </summary>
        public ENUserRole _enumUserRole;
        /// <summary>
        /// Static, so every instance shares one value.
        /// </summary>
        public static bool ChangedSatusTimecad;

        /// <summary>
        /// A single evaluator used by every ShowButtonFor case; each case chains its conditions
        /// with And and reads the outcome with Evalue.
        /// </summary>
        private readonly RuleEvaluator _ruleEvaluator = new RuleEvaluator();


        public TimecardByShisftsVM timecard { get; set; }
        public TimeSheetVM _timeSheetContainer { get; set; }
        /// <summary>
        /// Period offset passed to GetDetailedTimecardAsync; isValidPeriod accepts only 0 and -1.
        /// </summary>
        public int _period { get; set; } 
        public string _employeeID { get; set; }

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


        /// <summary>
        /// CurrentPeriod and None share the value 0; isValidPeriod compares only the numbers 0 and
        /// -1.
        /// </summary>
        private enum ENTImecardPeriod
        {
            CurrentPeriod = 0,
            LastPeriod = -1,
            None = 0
        }

        /// <summary>
        /// Read-and-clear: a true value is returned once, and a later call returns false until the
        /// flag is set again.
        /// </summary>
        public static bool IsChagedStatusTimecard()
        {
            bool aux = ChangedSatusTimecad;
            ChangedSatusTimecad = false;
            return aux;
        }


        public TimeSheetController(ENUserRole userRole, int period, string employeeId)
        {
            _enumUserRole = userRole;
            _period = period;
            _employeeID = employeeId;
        }

        /// <summary>
        /// Returns the given title unchanged when no timesheet is loaded. Otherwise it replaces the
        /// title with the period range in the current culture; for example, a period from 3 to 16
        /// March gives "Mar 03 - Mar 16".
        /// </summary>
        public string UpdateTitle(string title)
        {
            if (_timeSheetContainer != null)
            {
                var startDate = Converters.FromMls1970(_timeSheetContainer.StartPeriodMls1970).ToString("MMM dd");
                var endDate = Converters.FromMls1970(_timeSheetContainer.EndPeriodMls1970).ToString("MMM dd");
                title = string.Format("{0} - {1}", startDate, endDate);
            }
            return title;
        }

        public bool TimecardIsNull()
        {
            return _timeSheetContainer == null;
        }

        /// <summary>
        /// True only for _period 0 or -1; for example, -2 returns false, which also makes
        /// CanShowOptions false.
        /// </summary>
        public bool isValidPeriod()
        {
            return (_period == (int)ENTImecardPeriod.CurrentPeriod) || (_period == (int)ENTImecardPeriod.LastPeriod);
        }

        /// <summary>
        /// The null check runs first, and &amp;&amp; short-circuits, so the container's property is
        /// read only when a timesheet is loaded.
        /// </summary>
        public bool CanShowOptions()
        {
            return !TimecardIsNull() && isValidPeriod() && (_timeSheetContainer.EnumTimecardApprovalProcess != ENTimecardApprovalProcess.None);
        }

        /// <summary>
        /// Fetches the detailed timecard for _period and _employeeID and reports only whether one
        /// came back; the result is stored in neither _timeSheetContainer nor timecard. A null
        /// result returns false and leaves the flag untouched.
        /// </summary>
        public async Task<bool> UpdateTimecard()
        {
            bool response = false;
            var tc = await MelroRia.Client.GetDetailedTimecardAsync(_period, _employeeID);
            if (tc != null)
            {
                response = true;
                TimecardController.ChangedSatusTimecad = true;
            }
            return response;
        }

        /// <summary>
        /// Maps an undo to the previous status, based on the loaded timesheet's Status. For an
        /// Employee, ApprovedByEmployee, DisapprovedByEmployee or DisapprovedByManager go back to
        /// Pending. For an Admin, ApprovedByEmployee goes to Pending, and ApprovedByManager or
        /// DisapprovedByManager go to ApprovedByEmployee. Any other case returns the input
        /// unchanged, which from ChangeTimecardStatus is -1. The container must be non-null.
        /// </summary>
        private int calculateStatusUndo(int status)
        {
            if (_enumUserRole == ENUserRole.Employee)
            {
                if ((_timeSheetContainer.Status == (int)ENTimecardStatus.ApprovedByEmployee) ||
                    (_timeSheetContainer.Status == (int)ENTimecardStatus.DisapprovedByEmployee) ||
                    (_timeSheetContainer.Status == (int)ENTimecardStatus.DisapprovedByManager))
                {
                    status = (int)ENTimecardStatus.Pending;
                }
            }
            else
                if (_enumUserRole == ENUserRole.Admin)
                {
                    if (_timeSheetContainer.Status == (int)ENTimecardStatus.ApprovedByEmployee)
                    {
                        status = (int)ENTimecardStatus.Pending;
                    }
                    // The two admin checks test different statuses, so at most one assignment
                    // applies.
                    if ((_timeSheetContainer.Status == (int)ENTimecardStatus.ApprovedByManager) ||
                        (_timeSheetContainer.Status == (int)ENTimecardStatus.DisapprovedByManager))
                    {
                        status = (int)ENTimecardStatus.ApprovedByEmployee;
                    }
                }
            return status;
        }
       
        /// <summary>
        /// Returns false without a server call when no timesheet is loaded.
        /// </summary>
        public async Task<bool> ChangeTimecardStatus(int status, string notes)
        {
            if (_timeSheetContainer == null)
            {
                return false;
            }
            // Reviewed (1) is never posted as such; it is sent as ApprovedByEmployee (2).
            if (status == (int)ENTimecardStatus.Reviewed)
            {
                status = (int)ENTimecardStatus.ApprovedByEmployee;    
            }
            // None (-1) means undo; for example, an admin undoing a timesheet at ApprovedByManager
            // posts ApprovedByEmployee.
            if (status == (int)ENTimecardStatus.None)
            {
                status = calculateStatusUndo(status);
            }
            // Posts the loaded period bounds with the resolved status, the notes, the role, the
            // employee id and the email templates; the templates are null unless the caller has
            // assigned them.
            bool result = await MelroRia.Client.PostChangeTimeSheetStatusAsync(_timeSheetContainer.StartPeriodMls1970, _timeSheetContainer.EndPeriodMls1970, status, notes, _enumUserRole, _employeeID,
                                                                                  EmailBodyTemplate,EmailSubjetTemplate);
            // Only a successful post raises the change flag; a failed post returns false and
            // leaves the flag as it was.
            if (result)
            {
                TimecardController.ChangedSatusTimecad = true;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Every case except the two fixed false ones dereferences _timeSheetContainer without a
        /// null check, so a timesheet must be loaded first. Each ButtonType member has its own
        /// case, so default is reached only by values cast from outside the enum.
        /// </summary>
        public bool ShowButtonFor(ButtonType buttonType)
        {
            switch (buttonType)
            {
                case ButtonType.btnReviewEmployee:
                    {
                        // An employee may review only a Pending timesheet under the Manager or
                        // Manager_Employee process.
                        _ruleEvaluator.And(this._enumUserRole == ENUserRole.Employee)
                                      .And(this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.Pending)
                                      .And(((this._timeSheetContainer.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager_Employee
                                             || this._timeSheetContainer.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager)));
                        return _ruleEvaluator.Evalue();
                    }
                // The employee approve and disapprove buttons are hidden in every state.
                case ButtonType.btnApproveEmployee:
                    {
                        return false;
                    }
                case ButtonType.btnDisapproveEmployee:
                    {
                        return false;
                    }
                case ButtonType.btnUndoEmployee:
                    {
                        // Matches the three statuses that calculateStatusUndo rolls back to
                        // Pending for an employee.
                        _ruleEvaluator.And(this._enumUserRole == ENUserRole.Employee)
                                      .And((this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.DisapprovedByManager
                                           || this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.ApprovedByEmployee
                                           || this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.DisapprovedByEmployee));
                        return _ruleEvaluator.Evalue();
                    }
                case ButtonType.btnReviewAdmin:
                    {
                        // Admin review needs three things at once: Pending status, the
                        // Manager-only process, and ManagerCanEditTimeSheet set to true.
                        _ruleEvaluator.And(this._enumUserRole == ENUserRole.Admin)
                                      .And(((this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.Pending)
                                        && (this._timeSheetContainer.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager)
                                        && (this._timeSheetContainer.ManagerCanEditTimeSheet)));
                        return _ruleEvaluator.Evalue();
                    }
                case ButtonType.btnApproveAdmin:
                    {
                        // Approve and disapprove share the same rule: the employee must have
                        // approved first.
                        _ruleEvaluator.And(this._enumUserRole == ENUserRole.Admin)
                                      .And(this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.ApprovedByEmployee);
                        return _ruleEvaluator.Evalue();
                    }
                case ButtonType.btnDisapproveAdmin:
                    {
                        _ruleEvaluator.And(this._enumUserRole == ENUserRole.Admin)
                                     .And(this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.ApprovedByEmployee);
                        return _ruleEvaluator.Evalue();
                    }
                case ButtonType.btnUndoAdmin:
                    {
                        // The && group binds first, so the rule is ApprovedByEmployee under the
                        // Manager process, or ApprovedByManager, or DisapprovedByManager. All
                        // three have an admin undo mapping in calculateStatusUndo.
                        _ruleEvaluator.And(this._enumUserRole == ENUserRole.Admin)
                                      .And((this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.ApprovedByEmployee &&
                                            this._timeSheetContainer.EnumTimecardApprovalProcess == ENTimecardApprovalProcess.Manager)
                                            || (this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.ApprovedByManager)
                                            || (this._timeSheetContainer.EnumTimercadStatus == ENTimecardStatus.DisapprovedByManager));
                        return _ruleEvaluator.Evalue();
                    }
                default:
                    return true;
            }
        }

        /// <summary>
        /// Both templates are passed with every status change.
        /// </summary>
        public string EmailSubjetTemplate { get; set; }
        public string EmailBodyTemplate { get; set; }

    }
}
