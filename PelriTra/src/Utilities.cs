/*
 * Process-wide helpers and shared request state. Static fields hold the base address, tokens,
 * permissions and error flags. StartRequest clears the flags, and WorkWithResponseException sets
 * at most one flag plus ErrorOcurred from a caught exception, so callers reset before a request
 * and read the flags after it fails. Other methods build URLs and query strings, compute
 * Sunday-to-Saturday weeks and expand date ranges into per-day timestamps via
 * Converters.ToMls1970. They also split schedule shifts into per-weekday portions and parse the
 * colon-separated permission list for privilege checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using PelriTra.Constants;

namespace PelriTra
{
        public static class Utilities
        {
                /// <summary>
                /// Colon-separated integer codes such as "3:7:12"; PermitionsArray parses it on
                /// every check, and null or empty means no permissions.
                /// </summary>
                public static string Permissions;
                /// <summary>
                /// Base address; CreateURL joins it to a method path with no separator added, so
                /// one of the two must supply the slash.
                /// </summary>
                public static string ServerIPAddress = "https://api.timeclock.example";
                public static String ServerAccessToken = String.Empty;
                public static String HandShake = String.Empty;
                /// <summary>
                /// These flags, together with ErrorOcurred, IsOkRequest and LoginErrorType, are
                /// cleared by StartRequest; WorkWithResponseException sets one of them per handled
                /// failure.
                /// </summary>
                public static bool InvalidToken = false;
                public static bool OfflineMode = false;
                public static ErrorTypes ErrorOcurred = ErrorTypes.None;
                public static bool PunchOutOfRange = false;
                public static bool NetworkFailure = false;
                public static bool JobTrackingByProject = false;
                public static bool IsOkRequest = false;

                public static bool IsReminderEvent = false;
                public static bool IsReminderEventTravelTime = false;
                public static bool HasEWFM = false;

                public static byte[] PunchUserPicture = null;


                /// <summary>
                /// Null until assigned; nothing in this class initializes it.
                /// </summary>
                public static List<JobCodeStruct> Jobs { get; set; }
                /// <summary>
                /// Message of the last WebException or HttpRequestException handled; StartRequest
                /// does not clear it.
                /// </summary>
                public static String errorInfo = String.Empty;
                public static ENLoginError LoginErrorType = ENLoginError.none;

                public static string CreateURL(string methodConstUrl)
                {
                        return String.Format("{0}{1}", ServerIPAddress, methodConstUrl);
                }

                /// <summary>
                /// Always appends a new query string starting with '?', so url must not already
                /// carry one. Only the name is URL-encoded: page 2, maxPerPage 20 and name "north
                /// site" give "?Page=2&amp;MaxPerPage=20&amp;Name=north+site" after the path.
                /// </summary>
                public static string CreateURLPaginationFilter(string url, string name_or_id, int page, int maxPerPage)
                {
                        return Utilities.CreateURL(url) + String.Format("?Page={0}&MaxPerPage={1}&Name={2}", page, maxPerPage, WebUtility.UrlEncode(name_or_id));
                }


                /// <summary>
                /// Returns the Sunday of startDate's week moved by deviation weeks, and outputs the
                /// following Saturday as endDate; the time of day is kept. DayOfWeek counts Sunday
                /// as 0, so subtracting its value lands on Sunday. A Wednesday (3) with deviation
                /// -1 goes back 3 days and then 7 more, and endDate is 6 days after that Sunday.
                /// </summary>
                public static DateTime CalculateWeeks(int deviation, DateTime startDate, out DateTime endDate)
                {
                        if (startDate.DayOfWeek != DayOfWeek.Sunday)
                        {
                                startDate = startDate.AddDays(((int)startDate.DayOfWeek * -1));
                        }
                        startDate = startDate.AddDays(deviation * 7);
                        endDate = startDate.AddDays(6);
                        return startDate;
                }

                /// <summary>
                /// Errors other than WebException and HttpRequestException (whose status
                /// MelroRia.PrintServerError puts in Data) are ignored and leave the flags
                /// unchanged. Call StartRequest first so flags from an earlier request do not linger.
                /// </summary>
                public static void WorkWithResponseException(Exception ex)
                {
                        var webEx = ex as WebException;
                        var httpEx = ex as System.Net.Http.HttpRequestException;
                        if (webEx != null || httpEx != null)
                        {
                                errorInfo = ex.Message;
                                // Connection failures are checked first and win over any status
                                // code: a WebException needs status ConnectFailure, and an
                                // HttpRequestException needs an inner SocketException.
                                if (webEx != null ? webEx.Status == WebExceptionStatus.ConnectFailure : ex.InnerException is System.Net.Sockets.SocketException)
                                {
                                        OfflineMode = true;
                                        ErrorOcurred = ErrorTypes.OfflineMode;
                                        return;
                                }
                                // A WebException supplies the status through its response, an
                                // HttpRequestException only through a "StatusCode" entry in Data;
                                // 401 and 403 mean an expired session, 406 a punch out of range.
                                var response = webEx != null ? ((HttpWebResponse)webEx.Response) : null;
                                if (response != null || (httpEx != null && httpEx.Data.Contains("StatusCode")))
                                {
                                        var statusCode = response != null ? response.StatusCode : (HttpStatusCode)httpEx.Data["StatusCode"];
                                        if (statusCode == HttpStatusCode.Forbidden || statusCode == HttpStatusCode.Unauthorized)
                                        {
                                                InvalidToken = true;
                                                ErrorOcurred = ErrorTypes.SessionExpired;
                                                return;
                                        }
                                        if (statusCode == HttpStatusCode.NotAcceptable)
                                        {
                                                PunchOutOfRange = true;
                                                ErrorOcurred = ErrorTypes.PunchOutOfRange;
                                                return;
                                        }
                                }
                                // Reached for every other status and when no status is available,
                                // so any unrecognized HTTP failure is reported as a network error.
                                NetworkFailure = true;
                                ErrorOcurred = ErrorTypes.NetworkError;
                        }
                }

                /// <summary>
                /// Call before each request; errorInfo, the tokens and Permissions are left as they
                /// are.
                /// </summary>
                public static void StartRequest()
                {
                        InvalidToken = false;
                        OfflineMode = false;
                        PunchOutOfRange = false;
                        NetworkFailure = false;
                        ErrorOcurred = ErrorTypes.None;
                        IsOkRequest = false;
                        LoginErrorType = ENLoginError.none;
                }

                #region Schedule Transformation 

                /// <summary>
                /// Distributes shifts over seven weekday groups, Sunday first, so a group's index
                /// equals (int)DayOfWeek, and returns only groups that received items. Start and
                /// end come from FromMls1970, so they carry the clock values the server sent. Dates
                /// from different weeks with the same weekday share one group, whose Name is the
                /// last date written.
                /// </summary>
                private static List<WeeklyShiftItemGroup> TransformSchedule(List<ScheduleReceiver> schedule, DateTime startReferenceDate)
                {
                        var weeklyShiftItems = new List<WeeklyShiftItemGroup>() {
			new WeeklyShiftItemGroup { DayOfWeek = DayOfWeek.Sunday },
			new WeeklyShiftItemGroup { DayOfWeek = DayOfWeek.Monday },
			new WeeklyShiftItemGroup { DayOfWeek = DayOfWeek.Tuesday },
			new WeeklyShiftItemGroup { DayOfWeek = DayOfWeek.Wednesday },
			new WeeklyShiftItemGroup { DayOfWeek = DayOfWeek.Thursday },
			new WeeklyShiftItemGroup { DayOfWeek = DayOfWeek.Friday },
			new WeeklyShiftItemGroup { DayOfWeek = DayOfWeek.Saturday } };

                        // Alternates 1, 2, 1, 2 per shift, starting from 0, so neighbouring shifts
                        // get different IsGoupedWithColor values while all portions of one shift
                        // share the same one.
                        var prevValue = 0;
                        foreach (var shift in schedule)
                        {
                                var startTime = Converters.FromMls1970(shift.StartDateTime);
                                var endTime = Converters.FromMls1970(shift.EndDateTime);

                                // Any AbsenceHours of zero or more marks an absence, which becomes
                                // one item on the start day with no EndTime; a regular shift needs
                                // negative AbsenceHours to reach the branches below.
                                if (shift.AbsenceHours >= 0)
                                {
                                        prevValue = (prevValue == 0 || prevValue == 2) ? 1 : 2;
                                        weeklyShiftItems[(int)startTime.DayOfWeek].Items.Add(new ShiftPortion() { StartTime = startTime, IsGoupedWithColor = prevValue, AbsenceHours = shift.AbsenceHours, Name = shift.ShiftName });
                                        weeklyShiftItems[(int)startTime.DayOfWeek].Name = startTime.ToString("dddd, MMM dd");
                                }
                                else if (startTime.Date == endTime.Date)
                                {
                                        prevValue = (prevValue == 0 || prevValue == 2) ? 1 : 2;
                                        weeklyShiftItems[(int)startTime.DayOfWeek].Items.Add(new ShiftPortion() { StartTime = startTime, EndTime = endTime, IsGoupedWithColor = prevValue, Name = shift.ShiftName });
                                        weeklyShiftItems[(int)startTime.DayOfWeek].Name = startTime.ToString("dddd, MMM dd");
                                }
                                else
                                {
                                        prevValue = (prevValue == 0 || prevValue == 2) ? 1 : 2;
                                        // An overnight shift ending on startReferenceDate's day
                                        // contributes only its tail, from midnight to endTime, and
                                        // nothing for the day it started.
                                        if (endTime.Date == startReferenceDate.Date)
                                        {
                                                weeklyShiftItems[(int)endTime.DayOfWeek].Items.Add(new ShiftPortion() { StartTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, 0, 0, 0), EndTime = endTime, IsGoupedWithColor = prevValue, Name = shift.ShiftName, IsPartialEnd = true });
                                                weeklyShiftItems[(int)endTime.DayOfWeek].Name = endTime.ToString("dddd, MMM dd");
                                        }
                                        else
                                        {
                                                // days is at least 1 here because the dates differ,
                                                // and the loop makes days+1 portions. For 22:00 to
                                                // 06:00 the next day, days is 1: 22:00-23:59:59
                                                // marked IsPartialStart, then 00:00-06:00 marked
                                                // IsPartialEnd. Longer spans add full-day
                                                // IsPartialMiddle portions between them.
                                                var days = (endTime.Date - startTime.Date).TotalDays;
                                                for (var i = 0; i <= days; i++)
                                                {
                                                        // current keeps startTime's clock time, which the
                                                        // first portion uses as its start; later portions
                                                        // use only its date.
                                                        var current = startTime.AddDays(i);
                                                        var shiftPortion = new ShiftPortion() { Name = shift.ShiftName, IsPartialStart = (i == 0), IsPartialEnd = (i == days), IsPartialMiddle = ((i != 0) && (!(i == days))), IsGoupedWithColor = prevValue, StartTime = new DateTime(current.Year, current.Month, current.Day, 0, 0, 0), EndTime = new DateTime(current.Year, current.Month, current.Day, 23, 59, 59) };

                                                        if (shiftPortion.IsPartialStart)
                                                        {
                                                                shiftPortion.StartTime = current;
                                                        }
                                                        else if (shiftPortion.IsPartialEnd)
                                                        {
                                                                shiftPortion.EndTime = endTime;
                                                        }
                                                        weeklyShiftItems[(int)current.DayOfWeek].Items.Add(shiftPortion);
                                                        weeklyShiftItems[(int)current.DayOfWeek].Name = current.ToString("dddd, MMM dd");
                                                }
                                        }
                                }
                        }
                        return weeklyShiftItems.Where(i => i.Items.Count > 0).ToList();
                }

                #endregion


                #region SELECTOR

                /// <summary>
                /// Turns each range into day values from Converters.ToMls1970. A range whose end
                /// date is not after its start date gives one value, StartDate with its time of
                /// day. Otherwise every day from start to end inclusive is added at midnight, so a
                /// Monday-to-Wednesday range gives three values. Overlapping ranges yield
                /// duplicates, which are kept.
                /// </summary>
                public static List<Int64> ConvertDateRangesToDates(List<TimeRange> dateRanges)
                {
                        var dates = new List<Int64>();

                        foreach (var range in dateRanges)
                        {
                                if (range.StartDate.Date >= range.EndDate.Date)
                                {
                                        dates.Add(Converters.ToMls1970(range.StartDate));
                                }
                                else
                                {
                                        var days = range.EndDate.Date.Subtract(range.StartDate.Date).TotalDays;
                                        for (int i = 0; i <= days; i++)
                                        {
                                                dates.Add(Converters.ToMls1970(range.StartDate.Date.AddDays(i)));
                                        }
                                }
                        }
                        return dates;
                }

                #endregion

                #region FORMAT CONTROLS

                /// <summary>
                /// hh is the 12-hour clock (01-12), and the pattern has no AM/PM designator.
                /// </summary>
                public static string GetTimeFormat()
                {
                        return "hh:mm:ss";
                }

                /// <summary>
                /// Month first; in DateTime formatting '/' becomes the current culture's date
                /// separator.
                /// </summary>
                public static string GetDateFormat()
                {
                        return "MM/dd/yyyy";
                }

                #endregion

                #region FILTERING METHODS

                /// <summary>
                /// Builds a fragment such as "Jobs[0]=A&amp;Jobs[1]=B&amp;Dept[0]=C". Groups with
                /// nothing selected are skipped, and the index counts only selected entries and
                /// restarts at 0 for each group. Selecteds[i] is matched to Filters[i] by position.
                /// Codes are inserted without URL encoding, and with no selection at all the result
                /// is empty.
                /// </summary>
                public static string FormatFilterGroups(List<FilterGroup> filters)
                {

                        var toReturn = String.Empty;
                        foreach (var filter in filters)
                        {
                                if (filter.Selecteds.Count((s) => s) > 0)
                                {
                                        var groupName = filter.Name;
                                        var currentFilter = String.Empty;
                                        var index = 0;
                                        for (int i = 0; i < filter.Selecteds.Length; i++)
                                        {
                                                if (filter.Selecteds[i])
                                                {
                                                        currentFilter += String.Format("{0}[{1}]={2}&", groupName, index, filter.Filters[i].Code);
                                                        index++;
                                                }
                                        }
                                        toReturn += currentFilter;
                                }
                        }

                        //remove the final portion
                        if (!String.IsNullOrEmpty(toReturn) && toReturn[toReturn.Length - 1] == '&')
                        {
                                toReturn = toReturn.Remove(toReturn.Length - 1);
                        }

                        return toReturn;
                }

                /// <summary>
                /// Looks only at groups named exactly "Jobs" and returns "ProjectID=" with the
                /// Description, not the Code, of the first selected entry; later selections are
                /// ignored. Returns an empty string when no such group has a selection.
                /// </summary>
                public static string GetProjectsID(List<FilterGroup> filters)
                {
                        foreach (var filter in filters)
                        {
                                if (filter.Name.Equals("Jobs"))
                                {
                                        var groupName = "ProjectID";

                                        for (int i = 0; i < filter.Selecteds.Length; i++)
                                        {
                                                if (filter.Selecteds[i])
                                                {
                                                        return string.Format("{0}={1}", groupName, filter.Filters[i].Description);
                                                }
                                        }
                                }
                        }
                        return "";
                }

                #endregion

                #region ROLES

                /// <summary>
                /// Splits on ':' and converts each piece with Convert.ToInt32, which throws
                /// FormatException for a non-numeric or empty piece, such as the middle of "3::7".
                /// </summary>
                public static List<int> PermitionsArray()
                {
                        if (!string.IsNullOrEmpty(Utilities.Permissions))
                        {
                                return Permissions.Split(new char[] { ':' }).Select(p => Convert.ToInt32(p)).ToList();
                        }
                        else
                        {
                                return new List<int>();
                        }
                }

                public static bool HasPermition(PelriTra.Constants.PrivilegeTypeEnum permition)
                {
                        var permitions = PermitionsArray();
                        return permitions.Contains((int)permition);
                }

                /// <summary>
                /// True only when every listed privilege is present; an empty array returns true.
                /// </summary>
                public static bool HasPermition(PelriTra.Constants.PrivilegeTypeEnum[] permitions)
                {
                        var permitionsArray = PermitionsArray();
                        foreach (var p in permitions)
                        {
                                if (!permitionsArray.Contains((int)p))
                                {
                                        return false;
                                }
                        }
                        return true;
                }

                #endregion

                /// <summary>
                /// Ordinal, case-sensitive search for the last match, replaced once: ("a,b,c", ",",
                /// " and ") gives "a,b and c"; Source comes back unchanged when Find is absent.
                /// </summary>
                public static String ReplaceLastOccurrence(String Source, String Find, String Replace)
                {
                        int place = Source.LastIndexOf(Find, StringComparison.Ordinal);
                        if (place == -1)
                        {
                                return Source;
                        }
                        return Source.Remove(place, Find.Length).Insert(place, Replace);
                }


                /// <summary>
                /// Maps the seven exact, case-sensitive server codes to ENLoginError; any other
                /// string, null included, becomes unauthorized.
                /// </summary>
                public static ENLoginError GetLoginErrorType(string error)
                {

                        switch (error)
                        {
                                case "user_not_exist":
                                        return ENLoginError.user_not_exist;
                                case "user_not_confirmed":
                                        return ENLoginError.user_not_confirmed;
                                case "user_is_not_employee":
                                        return ENLoginError.user_is_not_employee;
                                case "user_inactive":
                                        return ENLoginError.user_inactive;
                                case "invalid_permissions":
                                        return ENLoginError.invalid_permissions;
                                case "invalid_credentials":
                                        return ENLoginError.invalid_credentials;
                                case "invalid_imei":
                                        return ENLoginError.invalid_imei;
                                default:
                                        return ENLoginError.unauthorized;
                        }


                }
        }


}
