// Stand-in of the company's back-end service: the data it keeps in memory (loaded from seed.json) and
// what it computes from them (timecards, totals, who is in, schedules, absences, time sheets).
using System.Globalization;
using Newtonsoft.Json;
using PelriTra;

namespace StubServer
{
    public class Seed { public List<Co> Companies; }
    public class Item { public string Code, Name; }
    public class Job { public string Code, Name; public int Project; public bool Travel; }
    public class Proj { public int Id; public string Name; }
    public class Geo { public int Id; public string Name, Address; public double Lat, Lng, Radius; }
    public class AType { public int Id, Kind; public string Name; public bool Negative; }

    public class Co
    {
        public string Name, Redirect;
        public int Process, GeoMode;
        public bool ByProject, Advance, NoteRequired, ManagerEdits;
        public Dictionary<string, string> Codes;
        public List<Item> Departments, Positions, Locations;
        public List<Proj> Projects;
        public List<Job> Jobs;
        public List<Geo> Geo;
        public List<AType> AbsenceTypes;
        public List<U> Users;
        public List<Req> Requests = new List<Req>();
    }

    public class U
    {
        public string Id, User, Password, First, Last, Role, Codes, Dept, Pos, Loc, Shift, Days, State, Imei;
        public int Geo;
        public double Rate;
        public List<string> Jobs = new List<string>();
        public List<int> Projects = new List<int>();
        public Dictionary<int, double> Balances = new Dictionary<int, double>();
        public bool History, InNow, EditTimecard, TimeSheet, PostEntries, NoMobile, Picture;
        [JsonIgnore] public Co Co;
        [JsonIgnore] public byte[] Photo;
        public string Name { get { return First + " " + Last; } }
        public bool IsAdmin { get { return Role == "Admin"; } }
        public string Perms { get { return Co.Codes.TryGetValue(Codes ?? "", out var c) ? c : ""; } }
        public bool Has(int code) { return Perms.Split(':').Contains(code.ToString()); }
    }

    /// <summary>An absence request; Days (seed) are offsets from today, Dates the days asked.</summary>
    public class Req
    {
        public int Id, Type;
        public string Emp, Note, Reason, Status = "Pending";
        public double Hours;
        public List<int> Days;
        public List<DateTime> Dates;
        public List<long> AbsIds;
    }

    /// <summary>One punch. A user's punches in time order alternate in, out, in, out.</summary>
    public class Clock { public string Id, Emp, Job, Address, Note; public DateTime T; public int Project, Geo; public double Lat, Lng; public byte[] Pic; }
    public class Sched { public string Id, Emp; public DateTime Start, End; }
    public class Entry { public string Emp, Job, Dept, Loc, Note; public DateTime Day; public int Hrs, Mins, Project; public double Qty; }

    public class Store
    {
        public List<Co> Cos;
        public Dictionary<string, U> Tokens = new Dictionary<string, U>();
        public Dictionary<string, (U u, string dev)> Shakes = new Dictionary<string, (U, string)>();
        public Dictionary<string, (U u, string hash)> Sso = new Dictionary<string, (U, string)>();
        /// <summary>The time sheet each caller read last: a posted time sheet carries no user id.</summary>
        public Dictionary<U, U> SheetOf = new Dictionary<U, U>();
        public List<Clock> Clocks = new List<Clock>();
        public List<Sched> Scheds = new List<Sched>();
        public List<Entry> Entries = new List<Entry>();
        public Dictionary<string, int> TcStatus = new Dictionary<string, int>(), TsStatus = new Dictionary<string, int>();
        /// <summary>Each timecard's status before its last change: an undo (status -1) returns to it.</summary>
        public Dictionary<string, int> TcWas = new Dictionary<string, int>();
        int next = 1;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static DateTime Now { get { return DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified); } }
        public static DateTime Week(int dev) { return Week(Now, dev); }
        public static DateTime Week(DateTime day, int dev = 0) { return Utilities.CalculateWeeks(dev, day, out _).Date; }
        public static string Iso(DateTime d) { return d.ToString("yyyy-MM-ddTHH:mm:ss", Inv); }
        public static string Hm(double h) { int m = (int)Math.Round(h * 60); return string.Format("{0:00}:{1:00}", m / 60, m % 60); }
        public static string Dc(double h) { return h.ToString("0.00"); }
        public static string Span(DateTime from) { return from.ToString("MMM dd", Inv) + " - " + from.AddDays(6).ToString("MMM dd", Inv); }
        public string NewId() { return (next++).ToString(); }

        public Store(string seedPath, IDictionary<string, string> redirects)
        {
            Cos = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath)).Companies;
            var today = Now.Date;
            foreach (var co in Cos)
            {
                if (redirects.TryGetValue(co.Name, out var r))
                    co.Redirect = r;
                co.Users.ForEach(u => u.Co = co);
                foreach (var u in co.Users.Where(u => u.Shift != null))
                {
                    var t = u.Shift.Split('-').Select(x => TimeSpan.Parse(x, Inv)).ToArray();
                    for (var d = today.AddDays(-10); d <= today.AddDays(10); d = d.AddDays(1))
                        if (u.Days.Contains(((int)d.DayOfWeek).ToString()))
                            Scheds.Add(new Sched { Id = NewId(), Emp = u.Id, Start = d + t[0], End = d + t[1] + (t[1] > t[0] ? TimeSpan.Zero : TimeSpan.FromDays(1)) });
                }
                foreach (var q in co.Requests)
                {
                    q.Id = next++;
                    q.Dates = q.Days.Select(d => today.AddDays(d)).ToList();
                    q.AbsIds = q.Dates.Select(d => (long)next++).ToList();
                }
                foreach (var u in co.Users.Where(u => u.History))
                {
                    var job = co.Jobs.First(j => !j.Travel && u.Jobs.Contains(j.Code));
                    foreach (var s in Scheds.Where(s => s.Emp == u.Id && s.Start.Date < today && !Absences(u, s.Start.Date, s.Start.Date.AddDays(1)).Any()))
                    {
                        int k = (s.Start.Day * 7 + int.Parse(u.Id)) % 11 - 5;
                        Add(u, s.Start.AddMinutes(k), job.Code, job.Project, null, null);
                        Add(u, s.End.AddMinutes(k + 3), job.Code, job.Project, null, null);
                        if (u.TimeSheet)
                            Entries.Add(new Entry { Emp = u.Id, Day = s.Start.Date, Hrs = 8, Project = job.Project == 0 ? -1 : job.Project, Job = job.Code, Dept = u.Dept, Loc = u.Loc, Note = "" });
                    }
                    if (u.InNow)
                        Add(u, Now.AddHours(-2), job.Code, job.Project, null, null);
                }
            }
        }

        public Clock Add(U u, DateTime t, string job, int project, Punch p, Geo g)
        {
            g = g ?? u.Co.Geo.FirstOrDefault(x => x.Id == u.Geo);
            var c = new Clock { Id = NewId(), Emp = u.Id, T = t, Job = job, Project = project, Geo = g?.Id ?? 0, Note = p?.Note, Pic = p?.UserPicture,
                Lat = p != null ? p.Latitude : g?.Lat ?? 0, Lng = p != null ? p.Longitude : g?.Lng ?? 0, Address = p != null ? p.Address : g?.Address };
            Clocks.Add(c);
            return c;
        }

        public List<(Clock i, Clock o)> Pairs(string emp)
        {
            var l = Clocks.Where(c => c.Emp == emp).OrderBy(c => c.T).ToList();
            var r = new List<(Clock, Clock)>();
            for (int i = 0; i < l.Count; i += 2)
                r.Add((l[i], i + 1 < l.Count ? l[i + 1] : null));
            return r;
        }

        public bool IsIn(string emp) { return Clocks.Count(c => c.Emp == emp) % 2 == 1; }

        public IEnumerable<(DateTime d, Req q, AType t)> Absences(U u, DateTime from, DateTime to)
        {
            return u.Co.Requests.Where(q => q.Emp == u.Id && q.Status == "Approved")
                .SelectMany(q => q.Dates.Where(d => d >= from && d < to).Select(d => (d, q, u.Co.AbsenceTypes.First(a => a.Id == q.Type))));
        }

        /// <summary>Balance of an absence type less what approved requests already took.</summary>
        public double Available(U u, int type)
        {
            return u.Balances.GetValueOrDefault(type) - u.Co.Requests.Where(q => q.Emp == u.Id && q.Type == type && q.Status == "Approved").Sum(q => q.Hours * q.Dates.Count);
        }

        public static string Key(U u, DateTime from) { return u.Id + "|" + from.ToString("yyyyMMdd"); }

        double Worked(U u, DateTime from, DateTime to)
        {
            return Pairs(u.Id).Where(p => p.o != null && p.i.T >= from && p.i.T < to).Sum(p => (p.o.T - p.i.T).TotalHours);
        }

        public TimecardByShisftsVM Timecard(U u, DateTime from)
        {
            var tc = new TimecardByShisftsVM { Status = TcStatus.GetValueOrDefault(Key(u, from)), StartTimeFrom1970 = from.ToMls1970(), EndTimeFrom1970 = from.AddDays(7).AddSeconds(-1).ToMls1970(),
                EmployeeCanEditTimecard = u.EditTimecard, TimecardApprovalProcess = u.Co.Process };
            double week = 0;
            for (var d = from; d < from.AddDays(7); d = d.AddDays(1))
            {
                var row = new ShiftRowVM { StartDate = Iso(d), EndDate = Iso(d), Status = tc.Status };
                var sched = Scheds.FirstOrDefault(s => s.Emp == u.Id && s.Start.Date == d);
                foreach (var (i, o) in Pairs(u.Id).Where(p => p.i.T.Date == d))
                    row.Logs.Add(new TimeCardLogVM { Date = Iso(d), TimeIn = Iso(i.T), TimeOut = o == null ? "" : Iso(o.T), IdTimeIn = i.Id, IdTimeOut = o?.Id, CrossDay = o != null && o.T.Date > d,
                        LateArrived = sched != null && row.Logs.Count == 0 && i.T > sched.Start.AddMinutes(1), GracePeriod = sched != null && i.T <= sched.Start.AddMinutes(5) });
                double abs = 0;
                foreach (var (day, q, t) in Absences(u, d, d.AddDays(1)))
                {
                    abs += q.Hours;
                    row.Logs.Add(new TimeCardLogVM { Date = Iso(d), Absence = true, AbsenceType = (AbsenceTypeEnum)t.Kind, Reason = t.Name, TimeIn = "", TimeOut = "" });
                }
                if (row.Logs.Count == 0)
                    continue;
                double worked = Worked(u, d, d.AddDays(1)), reg = Math.Max(0, Math.Min(worked, 40 - week));
                week += worked;
                row.RegularHoursDecimal = Math.Round(reg, 2);
                row.OvertimeHoursDecimal = Math.Round(worked - reg, 2);
                row.TotalHoursDecimal = Math.Round(worked + abs, 2);
                row.RegularHoursTicks = TimeSpan.FromHours(reg).Ticks;
                row.OvertimeHoursTicks = TimeSpan.FromHours(worked - reg).Ticks;
                row.TotalHoursTicks = TimeSpan.FromHours(worked + abs).Ticks;
                tc.Shifts.Add(row);
            }
            return tc;
        }

        /// <summary>A status (ENTimecardStatus) in the totals' codes: 0 working (a time sheet: pending), 1 not submitted, 2 submitted, 3 approved, 4 denied.</summary>
        static readonly int[] TotalsCodes = { 0, 2, 2, 4, 3, 4 };
        /// <summary>A timecard's status: a past period not yet acted on reads as not submitted.</summary>
        static int TotalsStatus(int st, int dev) { return st == 0 ? (dev < 0 ? 1 : 0) : TotalsCodes[st]; }

        public TimeCardTotals Totals(U u, int dev, bool sheet)
        {
            var from = Week(dev);
            var abs = sheet ? new List<(DateTime d, Req q, AType t)>() : Absences(u, from, from.AddDays(7)).ToList();
            double A(params int[] kinds) { return abs.Where(a => kinds.Contains(a.t.Kind)).Sum(a => a.q.Hours); }
            double worked = sheet ? Entries.Where(e => e.Emp == u.Id && e.Day >= from && e.Day < from.AddDays(7)).Sum(e => e.Hrs + e.Mins / 60.0) : Worked(u, from, from.AddDays(7));
            double reg = Math.Min(worked, 40), ot = worked - reg, pto = A(1, 2, 3, 4, 5, 6);
            return new TimeCardTotals
            {
                TotalHours = Hm(worked + pto), TotalHoursDecimal = Dc(worked + pto), TotalRegular = Hm(reg), TotalRegularDecimals = Dc(reg), TotalOT = Hm(ot), TotalOTDecimals = Dc(ot),
                TotalOT2 = Hm(0), TotalOT2Decimals = Dc(0), TotalLBP = Hm(0), TotalLBPDecimals = Dc(0), TotalOOS = Hm(0), TotalOOSDecimals = Dc(0),
                TotalPTO = Hm(pto), TotalPTODecimals = Dc(pto), TotalSick = Hm(A(1)), TotalSickDecimals = Dc(A(1)), TotalHoliday = Hm(A(2)), TotalHolidayDecimals = Dc(A(2)),
                TotalVacation = Hm(A(3)), TotalVacationDecimals = Dc(A(3)), TotalOther = Hm(A(4, 5, 6)), TotalOtherDecimals = Dc(A(4, 5, 6)),
                SalaryType = "Hourly", TotalAmount = Dc((reg + pto + ot * 1.5) * u.Rate), Status = sheet ? TotalsCodes[TsStatus.GetValueOrDefault(Key(u, from))] : TotalsStatus(TcStatus.GetValueOrDefault(Key(u, from)), dev),
                StartDateMls1970 = from.ToMls1970(), EndDateMls1970 = from.AddDays(6).ToMls1970(), Desviation = dev
            };
        }

        static string Msg(EmployeeDayStatusEnum s)
        {
            return s == EmployeeDayStatusEnum.NotAvailable ? "UIMessages.Who_Is_In_Not_Available" : "UIMessages.Who_Is_In_State_" + s;
        }

        public EmployeeDayStatusVM DayStatus(U u)
        {
            var today = Now.Date;
            string na = Msg(EmployeeDayStatusEnum.NotAvailable);
            string Tm(DateTime t) { return t.ToString("hh:mm tt", Inv); }
            var sched = Scheds.FirstOrDefault(s => s.Emp == u.Id && s.Start.Date == today);
            var pairs = Pairs(u.Id).Where(p => p.i.T.Date == today || p.o == null).ToList();
            var first = pairs.FirstOrDefault().i;
            var last = pairs.LastOrDefault();
            bool late = sched != null && first != null && first.T > sched.Start.AddMinutes(5);
            var st = first != null ? (last.o == null ? (late ? EmployeeDayStatusEnum.WorkingLate : EmployeeDayStatusEnum.Working) : (late ? EmployeeDayStatusEnum.OutOfWorkLate : EmployeeDayStatusEnum.OutOfWork))
                : Absences(u, today, today.AddDays(1)).Any() ? EmployeeDayStatusEnum.ReportedAbsence
                : sched != null && sched.Start < Now ? EmployeeDayStatusEnum.Absent : EmployeeDayStatusEnum.NotAvailable;
            return new EmployeeDayStatusVM
            {
                ID = u.Id, Name = u.Name, Status = Msg(st), TimeInOrLast = first == null ? na : Tm(first.T), TimeOut = last.o == null ? na : Tm(last.o.T),
                Schedule = sched == null ? na : Tm(sched.Start) + " - " + Tm(sched.End), CrossDay = sched != null && sched.End.Date > today,
                Department = u.Co.Departments.FirstOrDefault(x => x.Code == u.Dept)?.Name, Location = u.Co.Locations.FirstOrDefault(x => x.Code == u.Loc)?.Name,
                TimeclockName = first == null ? null : "Mobile", JobCode = last.i == null ? null : last.i.Job
            };
        }

        public ClockInOutInfo Info(U u, bool travel)
        {
            var last = Clocks.Where(k => k.Emp == u.Id).OrderBy(k => k.T).LastOrDefault();
            var cur = IsIn(u.Id) ? last : null;
            var jobs = u.Co.Jobs.Where(j => j.Travel == travel && j.Project == 0 && u.Jobs.Contains(j.Code)).Select(Jcs).ToList();
            var projects = new[] { NoProject() }.Concat(u.Co.Projects.Where(p => u.Projects.Contains(p.Id)).Select(Pvm)).ToList();
            return new ClockInOutInfo { TimeMls1970 = Now.ToMls1970(), LastPunchMls1970 = last == null ? 0 : last.T.ToMls1970(), IsIn = cur != null, Jobs = jobs, Projects = projects,
                SelectedJobCode = jobs.FirstOrDefault(j => j.Code == cur?.Job), SelectedProject = projects.FirstOrDefault(p => p.ProjectId == cur?.Project) };
        }

        public static JobCodeStruct Jcs(Job j) { return new JobCodeStruct { Code = j.Code, Description = j.Name }; }
        public static ProjectVM Pvm(Proj p) { return new ProjectVM { ProjectId = p.Id, Description = p.Name }; }
        // Project -1 is the choice of no project: its jobs are the internal ones.
        public static ProjectVM NoProject() { return new ProjectVM { ProjectId = -1, Description = "No project" }; }

        public GeoPunchVM GeoPunches(U u, int period)
        {
            var from = Week(period);
            return new GeoPunchVM { Name = u.Name, DatePeriod = Span(from), PunchPositions = Clocks.Where(c => c.Emp == u.Id && c.T >= from && c.T < from.AddDays(7) && (c.Lat != 0 || c.Lng != 0))
                .OrderBy(c => c.T).GroupBy(c => (c.Lat, c.Lng, c.Address)).Select(g => new PunchPositionsVM { Latitude = (decimal)g.Key.Lat, Longitude = (decimal)g.Key.Lng, Address = g.Key.Address,
                    DateTime = g.Select(c => c.T.ToString("ddd MMM dd hh:mm tt", Inv)).ToList() }).ToList() };
        }

        public List<ScheduleReceiver> Schedule(U u, DateTime from, DateTime to)
        {
            var abs = Absences(u, from, to).ToList();
            string loc = u.Co.Locations.FirstOrDefault(x => x.Code == u.Loc)?.Name;
            var job = u.Co.Jobs.FirstOrDefault(j => !j.Travel && u.Jobs.Contains(j.Code));
            return Scheds.Where(s => s.Emp == u.Id && s.Start >= from && s.Start < to && !abs.Any(a => a.d == s.Start.Date))
                .Select(s => new ScheduleReceiver { Id = s.Id, StartDateTime = s.Start.ToMls1970(), EndDateTime = s.End.ToMls1970(), ShiftName = "Shift " + u.Shift, AbsenceHours = -1, Location = loc,
                    Job = job?.Name, Project = u.Co.Projects.FirstOrDefault(p => p.Id == job?.Project)?.Name })
                .Concat(abs.Select(a => new ScheduleReceiver { Id = a.q.AbsIds[a.q.Dates.IndexOf(a.d)].ToString(), StartDateTime = a.d.ToMls1970(), EndDateTime = a.d.ToMls1970(), ShiftName = a.t.Name, AbsenceHours = (float)a.q.Hours, Location = loc }))
                .ToList();
        }

        public TimeSheetVM Sheet(U u, int dev)
        {
            var from = Week(dev);
            var co = u.Co;
            int status = TsStatus.GetValueOrDefault(Key(u, from));
            var vm = new TimeSheetVM { DatePeriod = Span(from), Desviation = dev, StartPeriodMls1970 = from.ToMls1970(), EndPeriodMls1970 = from.AddDays(7).AddSeconds(-1).ToMls1970(), ProjectId = -1, Job = "",
                IsTimeSheet = u.TimeSheet, Status = status, ManagerCanEditTimeSheet = co.ManagerEdits, TimecardApprovalProcess = co.Process };
            foreach (var e in Entries.Where(e => e.Emp == u.Id && e.Day >= from && e.Day < from.AddDays(7)).OrderBy(e => e.Day))
                vm.Entries.Add(new TimeSheetEntryVM { Mls1970 = e.Day.ToMls1970(), Date = e.Day, Hrs = e.Hrs, Mins = e.Mins, Quantity = e.Qty, ProjectId = e.Project, Job = e.Job, Note = e.Note, Status = status,
                    JobName = co.Jobs.FirstOrDefault(j => j.Code == e.Job)?.Name, ProjectName = e.Project == -1 ? "-1" : co.Projects.FirstOrDefault(p => p.Id == e.Project)?.Name,
                    Department = e.Dept, DepartmentName = co.Departments.FirstOrDefault(x => x.Code == e.Dept)?.Name, Location = e.Loc, LocationName = co.Locations.FirstOrDefault(x => x.Code == e.Loc)?.Name,
                    Mls1970Selected = new List<long>() });
            return vm;
        }

        public UserInfo Info(U u)
        {
            return new UserInfo { UserName = u.User + u.Co.Name, FirstName = u.First, LastName = u.Last, CompanyID = u.Co.Name, EmployeeID = u.Id, UserPicture = u.Photo, UserRole = u.Role, Pin = u.Id,
                RequiredNoteSettings = u.Co.NoteRequired, HasTravelTimeJobs = u.Co.Jobs.Any(j => j.Travel && u.Jobs.Contains(j.Code)), IsTimeSheetUser = u.TimeSheet,
                TimeSheetAllowPostEntries = u.PostEntries, CanUseMobileTime = !u.NoMobile, PunchRequiereUserPicture = u.Picture };
        }
    }
}
