// Stand-in of the company's back-end service that Selmevik.WebClient.MelroRia calls: every endpoint it uses,
// answering JSON (Newtonsoft, as MelroRia reads it) from the data in Store. Listens where --urls says
// (http://127.0.0.1:5080 when not given). --Redirects:<company>=<base url> overrides a company's Redirect
// from the seed; an empty value serves the company here.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PelriTra;
using StubServer;

ServiceHost.Build(args).Run();

namespace StubServer
{
    public class Call
    {
        public HttpContext H;
        public string Body;
        public Store S;
        public U Me;
        public string Q(string name) { return H.Request.Query[name].ToString(); }
        public int QI(string name, int d = 0) { return int.TryParse(Q(name), out var v) ? v : d; }
        public bool QB(string name) { return bool.TryParse(Q(name), out var v) && v; }
        public T B<T>() { return JsonConvert.DeserializeObject<T>(Body); }
        /// <summary>The caller, or another employee of the caller's company when the caller is an admin; null otherwise.</summary>
        public U Who(string id)
        {
            if (string.IsNullOrEmpty(id) || id == Me.Id)
                return Me;
            var u = Me.Co.Users.FirstOrDefault(x => x.Id == id);
            return Me.IsAdmin ? u : null;
        }
    }

    public static class ServiceHost
    {
        static IResult Json(object o, int status = 200) { return Results.Content(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8, status); }
        static readonly IResult Forbid = Results.StatusCode(403), Bad = Results.StatusCode(400), Ok = Results.Ok();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var redirects = builder.Configuration.GetSection("Redirects").GetChildren().ToDictionary(c => c.Key, c => c.Value ?? "", StringComparer.OrdinalIgnoreCase);
            var s = new Store(Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "seed.json"), redirects);
            builder.Services.AddSingleton(s);
            var app = builder.Build();

            void Api(string verb, string path, Func<Call, object> f, bool auth = true)
            {
                app.MapMethods(path.StartsWith("/") ? path : "/api/employee/" + path, new[] { verb }, async (HttpContext h) =>
                {
                    var c = new Call { H = h, S = s, Body = await new StreamReader(h.Request.Body).ReadToEndAsync() };
                    object r;
                    lock (s)
                        r = auth && !s.Tokens.TryGetValue(h.Request.Headers["X-AccessToken"].ToString(), out c.Me) ? Results.StatusCode(401) : f(c);
                    return r as IResult ?? Json(r);
                });
            }
            IResult Fail(string code) { return Json(new ErrorDescription { Message = code }, 401); }
            IResult SignIn(Call c, U u)
            {
                string dev = c.H.Request.Headers["X-MobileId"];
                string err = u.State == "inactive" ? "user_inactive" : u.State == "unconfirmed" ? "user_not_confirmed" : u.State == "notemployee" ? "user_is_not_employee"
                    : u.Imei != null && u.Imei != dev ? "invalid_imei" : u.Perms == "" ? "invalid_permissions" : null;
                if (err != null)
                    return Fail(err);
                string token = Guid.NewGuid().ToString("N"), shake = Guid.NewGuid().ToString("N");
                s.Tokens[token] = u;
                s.Shakes[shake] = (u, dev);
                var hd = c.H.Response.Headers;
                hd["X-AccessToken"] = token;
                hd["X-DisplaySetting"] = u.Perms;
                hd["X-MobileHandShake"] = shake;
                hd["X-AdvanceScheduling"] = u.Co.Advance.ToString();
                return Json(s.Info(u));
            }
            IEnumerable<U> Staff(Call c)
            {
                var q = c.H.Request.Query;
                HashSet<string> F(string g) { return q.Where(k => k.Key.StartsWith(g + "[")).Select(k => k.Value.ToString()).ToHashSet(); }
                var deps = F("Departments");
                var pos = F("Positions");
                var jobs = F("Jobs");
                int.TryParse(c.Q("ProjectID"), out int pid);
                string name = c.Q("Name");
                return c.Me.Co.Users.Where(u => u.State == null && (c.Me.IsAdmin || u == c.Me) && (deps.Count == 0 || deps.Contains(u.Dept)) && (pos.Count == 0 || pos.Contains(u.Pos))
                    && (jobs.Count == 0 || u.Jobs.Any(jobs.Contains) || jobs.Contains("-1") && u.Projects.Contains(pid))
                    && (name == "" || u.Name.Contains(name, StringComparison.OrdinalIgnoreCase) || u.Id.StartsWith(name))).OrderBy(u => u.Last);
            }
            List<T> Page<T>(Call c, IEnumerable<T> l)
            {
                int n = c.QI("MaxPerPage");
                return c.QB("AllIds") || n <= 0 ? l.ToList() : l.Skip((Math.Max(c.QI("Page", 1), 1) - 1) * n).Take(n).ToList();
            }
            List<Employee> Emps(Call c, IEnumerable<U> l) { return Page(c, l).Select(u => new Employee { EmployeeID = u.Id, FullName = u.Name }).ToList(); }

            Api("POST", "login", c =>
            {
                string auth = c.H.Request.Headers.Authorization;
                if (auth == null || !auth.StartsWith("Basic "))
                    return s.Shakes.TryGetValue(c.H.Request.Headers["X-MobileHandShake"].ToString(), out var hs) && hs.dev == c.H.Request.Headers["X-MobileId"] ? SignIn(c, hs.u) : Fail("unauthorized");
                var p = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':', 3);
                var co = s.Cos.FirstOrDefault(x => x.Name.Equals(p[0], StringComparison.OrdinalIgnoreCase));
                if (co != null && !string.IsNullOrEmpty(co.Redirect))
                {
                    c.H.Response.Headers["X-Mobile-Redirect"] = co.Redirect;
                    return Results.StatusCode(404);
                }
                var u = co?.Users.FirstOrDefault(x => p.Length == 3 && x.User.Equals(p[1], StringComparison.OrdinalIgnoreCase));
                return u == null ? Fail("user_not_exist") : u.Password != p[2] ? Fail("invalid_credentials") : SignIn(c, u);
            }, false);
            Api("GET", "/api/sso/login", c =>
            {
                string code = c.Q("code"), hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code)));
                return s.Sso.Remove(c.Q("requestId"), out var r) && r.hash.Equals(hash, StringComparison.OrdinalIgnoreCase) ? SignIn(c, r.u) : Fail("unauthorized");
            }, false);
            Api("POST", "SSOToECScheduling", c =>
            {
                string id = Guid.NewGuid().ToString("N");
                s.Sso[id] = (c.Me, c.B<TokenRequest>().HashCode);
                return new SsoToken { RequestId = id, ServerUrl = c.H.Request.Scheme + "://" + c.H.Request.Host };
            });
            Api("GET", "timeserver", c => Store.Now.ToMls1970());

            Api("GET", "clocking", c => s.Info(c.Me, false));
            Api("GET", "traveltime", c => s.Info(c.Me, true));
            Api("POST", "clocking", c =>
            {
                var p = c.B<Punch>();
                var co = c.Me.Co;
                if (c.Me.NoMobile)
                    return new GeolocationContainer { HasPunchRestrictions = true, GeolocationList = new List<GeolocationVM>() };
                var g = co.Geo.FirstOrDefault(x => Meters(x, p.Latitude, p.Longitude) <= x.Radius);
                if (co.GeoMode == 1 && g == null)
                    return Results.StatusCode(406);
                if (co.GeoMode == 2)
                {
                    if (p.GeolocationID == 0)
                        return new GeolocationContainer { GeolocationList = co.Geo.Select(x => new GeolocationVM { Id = x.Id, Name = x.Name, Address = x.Address, Latitude = (decimal)x.Lat, Longitude = (decimal)x.Lng }).ToList() };
                    if ((g = co.Geo.FirstOrDefault(x => x.Id == p.GeolocationID)) == null)
                        return Bad;
                }
                var t = p.TimeMls1970 > 0 ? p.TimeMls1970.FromMls1970() : Store.Now;
                if (p.ForJobTransfer && s.IsIn(c.Me.Id))
                    s.Add(c.Me, t, p.JobCode, p.ProjectId, p, g);
                s.Add(c.Me, t, p.JobCode, p.ProjectId, p, g);
                return new GeolocationContainer { LogTime = t.ToMls1970(), GeolocationList = new List<GeolocationVM>() };
            });
            Api("GET", "jobprovider", c =>
            {
                int pid = c.QI("ProjectId", -1);
                return c.Me.Co.Jobs.Where(j => j.Project == Math.Max(pid, 0) && (!c.QB("JobsByUser") || c.Me.Jobs.Contains(j.Code))).Select(Store.Jcs).ToList();
            });
            Api("GET", "projectprovider", c => new[] { Store.NoProject() }
                .Concat(c.Me.Co.Projects.Where(p => !c.QB("ProjectsByUser") || c.Me.Projects.Contains(p.Id)).Select(Store.Pvm)).ToList());
            Api("GET", "filterprovider", c =>
            {
                List<Filter> L(bool on, IEnumerable<(string, string)> l) { return on ? l.Select(x => new Filter { Code = x.Item1, Description = x.Item2 }).ToList() : new List<Filter>(); }
                var co = c.Me.Co;
                return new FilterReceiver { departments = L(c.QB("filterdepartments"), co.Departments.Select(x => (x.Code, x.Name))), jobs = L(c.QB("filterjobs"), co.Jobs.Select(x => (x.Code, x.Name))),
                    positions = L(c.QB("filterpositions"), co.Positions.Select(x => (x.Code, x.Name))) };
            });
            Api("POST", "ecnomencprovider", c =>
            {
                var f = c.B<NomencFilter>();
                return (f.Type == NomencFilter.NomencType.Department ? c.Me.Co.Departments : c.Me.Co.Locations).Select(x => new NomencVM { Code = x.Code, Description = x.Name }).ToList();
            });
            Api("GET", "ecschedule", c => s.Schedule(c.Me, DateTime.Parse(c.Q("StartDate")).Date, DateTime.Parse(c.Q("EndDate")).Date.AddDays(1)));
            Api("POST", "ecimageprofile", c =>
            {
                c.Me.Photo = c.B<byte[]>();
                return Ok;
            });

            Api("GET", "ecemployee", c => Emps(c, Staff(c)));
            Api("GET", "ecwhoisin", c => c.Me.Has(42) ? Page(c, Staff(c)).Select(s.DayStatus).ToList() : (object)Forbid);
            Api("POST", "ecgeopunch", c =>
            {
                var f = c.B<GeopunchFilter>();
                var u = c.Who(f.UserID);
                return u == null ? Forbid : (object) s.GeoPunches(u, f.Period);
            });
            Api("GET", "addtime", c => c.Me.IsAdmin || c.Me.Has(31) ? Emps(c, Staff(c)) : (object)Forbid);
            Api("POST", "addtime", c =>
            {
                var a = c.B<AddTime>();
                var us = a.UserIDs.Select(c.Who).ToList();
                if (!(c.Me.IsAdmin || c.Me.Has(31)) || us.Contains(null))
                    return Forbid;
                var p = a.PunchDetails;
                us.ForEach(u => s.Add(u, a.Mls1970Date.FromMls1970(), p.JobCode, p.ProjectId, p, null));
                return Ok;
            });

            Api("GET", "timecard", c =>
            {
                var u = c.Who(c.Q("EmployeeId"));
                return u == null ? Forbid : (object) s.Totals(u, c.QI("Desviation"), false);
            });
            Api("GET", "detailedtimecard", c =>
            {
                var u = c.Who(c.Q("EmployeeID"));
                return u == null ? Forbid : (object) s.Timecard(u, Store.Week(c.QI("Desviation")));
            });
            Api("POST", "timecard", c =>
            {
                var ch = c.B<TimecardStatusChanger>();
                var u = c.Who(ch.EmployeeID);
                if (u == null || !ch.IsEmployee && !(c.Me.IsAdmin || c.Me.Has(111)) || ch.IsEmployee && u != c.Me)
                    return Forbid;
                var from = Store.Week(ch.startDateMls1970.FromMls1970());
                string key = Store.Key(u, from);
                int was = s.TcStatus.GetValueOrDefault(key);
                s.TcStatus[key] = ch.status < 0 ? s.TcWas.GetValueOrDefault(key) : ch.status;
                s.TcWas[key] = was;
                return s.Timecard(u, from);
            });
            Api("POST", "timecardedit", c =>
            {
                var logs = c.B<TimecardLogBulkEditVM[]>();
                var us = logs.Select(b => c.Who(b.UserId)).ToList();
                if (us.Any(u => u == null || !c.Me.IsAdmin && !u.EditTimecard))
                    return Forbid;
                for (int n = 0; n < logs.Length; n++)
                {
                    var b = logs[n];
                    var k = s.Clocks.FirstOrDefault(x => x.Id == b.LogId && x.Emp == us[n].Id);
                    if (b.OperationType == TimecardLogBulkEditVM.ReferenceDate)
                        continue;
                    if (b.LogId == null || b.LogId.StartsWith("new"))
                        s.Add(us[n], b.LogDate1970.FromMls1970(), null, 0, null, null);
                    else if (k != null && (b.OperationType == TimecardLogBulkEditVM.Deletion || b.LogDate1970 == 0))
                        s.Clocks.Remove(k);
                    else if (k != null)
                        k.T = b.LogDate1970.FromMls1970();
                }
                return Ok;
            });

            Api("GET", "ecpto", c => c.Me.Co.AbsenceTypes.Select(t => new PtoVM { UserID = c.Me.Id, AbsenceTypeID = t.Id, AbsenceTypeName = t.Name, AccrualID = t.Id, BaseOnTime = true,
                AccrualInformation = Store.Dc(c.Me.Balances.GetValueOrDefault(t.Id)) + " h a year", HoursAvailable = s.Available(c.Me, t.Id) }).ToList());
            Api("POST", "ecpto", c =>
            {
                var r = c.B<AbsencesRequest>();
                if (!c.Me.Co.AbsenceTypes.Any(t => t.Id == r.Type) || r.Dates == null || r.Dates.Count == 0 || r.TotalHours <= 0)
                    return Bad;
                var dates = r.Dates.Select(d => d.FromMls1970().Date).OrderBy(d => d).ToList();
                c.Me.Co.Requests.Add(new Req { Id = int.Parse(s.NewId()), Emp = c.Me.Id, Type = r.Type, Hours = r.TotalHours, Note = r.Note, Dates = dates, AbsIds = dates.Select(d => long.Parse(s.NewId())).ToList() });
                return Ok;
            });
            Api("GET", "ecptohistory", c => c.Me.Co.Requests.Where(q => q.Emp == c.Me.Id).OrderByDescending(q => q.Id).Select(q => new AbsencesRequest { ID = q.Id, Dates = q.Dates.Select(d => d.ToMls1970()).ToList(),
                Type = q.Type, TypeName = c.Me.Co.AbsenceTypes.First(t => t.Id == q.Type).Name, Note = q.Note, TotalHours = q.Hours, Status = q.Status }).ToList());
            Api("GET", "ecabsencerequestsapprove", c =>
            {
                if (!c.Me.Has(92))
                    return Forbid;
                var co = c.Me.Co;
                string name = c.Q("Name");
                return Page(c, co.Requests.Where(q => q.Status == "Pending").Select(q => (q, u: co.Users.First(x => x.Id == q.Emp), t: co.AbsenceTypes.First(x => x.Id == q.Type)))
                    .Where(x => name == "" || x.u.Name.Contains(name, StringComparison.OrdinalIgnoreCase))).Select(x => new AbsenceRequestListVM { ID = x.q.Id.ToString(), EmployeeName = x.u.Name,
                        AbsenceType = x.t.Name, HoursPerDay = Store.Dc(x.q.Hours), Hours_Available = Store.Dc(s.Available(x.u, x.t.Id)), TotalHours = Store.Dc(x.q.Hours * x.q.Dates.Count),
                        Dates = string.Join("; ", x.q.Dates.Select(d => d.ToString("MMM dd, yyyy"))), Requested = Store.Dc(x.q.Hours * x.q.Dates.Count), Reason = x.q.Note, Dates_Count = x.q.Dates.Count,
                        AbsenceIds = x.q.AbsIds, AllowNegativeValues = x.t.Negative }).ToList();
            });
            Api("POST", "ecabsencerequestsapprove", c =>
            {
                var a = c.B<AbsenceStatusVM>();
                var q = c.Me.Co.Requests.FirstOrDefault(r => r.Status == "Pending" && (r.Id.ToString() == a.IDs || a.AbsenceIds != null && r.AbsIds.Intersect(a.AbsenceIds).Any()));
                if (!c.Me.Has(92))
                    return Forbid;
                var u = q == null ? null : c.Me.Co.Users.First(x => x.Id == q.Emp);
                if (q == null || a.IsApproved && !c.Me.Co.AbsenceTypes.First(t => t.Id == q.Type).Negative && s.Available(u, q.Type) < q.Hours * q.Dates.Count)
                    return Bad;
                q.Status = a.IsApproved ? "Approved" : "Disapproved";
                q.Reason = a.Reason;
                return Ok;
            });

            Api("GET", "ectimesheet", c =>
            {
                var u = c.Who(c.Q("userid"));
                if (u == null)
                    return Forbid;
                s.SheetOf[c.Me] = u;
                return s.Sheet(u, c.QI("desviation"));
            });
            Api("POST", "ectimesheet", c =>
            {
                var vm = c.B<TimeSheetVM>();
                var u = s.SheetOf.GetValueOrDefault(c.Me) ?? c.Me;
                var from = vm.StartPeriodMls1970 != 0 ? Store.Week(vm.StartPeriodMls1970.FromMls1970()) : Store.Week(vm.Desviation);
                s.Entries.RemoveAll(e => e.Emp == u.Id && e.Day >= from && e.Day < from.AddDays(7));
                s.Entries.AddRange(vm.Entries.Select(e => new Entry { Emp = u.Id, Day = e.Mls1970 != 0 ? e.Mls1970.FromMls1970().Date : e.Date.Date, Hrs = e.Hrs, Mins = e.Mins, Qty = e.Quantity,
                    Project = e.ProjectId, Job = e.Job, Dept = e.Department, Loc = e.Location, Note = e.Note }));
                return Ok;
            });
            Api("GET", "ectimesheetuserlist", c => c.Me.IsAdmin || c.Me.Has(109) ? Emps(c, Staff(c).Where(u => u.TimeSheet)) : (object)Forbid);
            Api("GET", "ectimesheettotal", c =>
            {
                var u = c.Who(c.Q("EmployeeId"));
                return u == null ? Forbid : (object) s.Totals(u, c.QI("Desviation"), true);
            });
            Api("POST", "ectimesheetapproval", c =>
            {
                var ch = c.B<TimecardStatusChanger>();
                var u = c.Who(ch.EmployeeID);
                if (u == null || !ch.IsEmployee && !(c.Me.IsAdmin || c.Me.Has(109)) || ch.IsEmployee && u != c.Me)
                    return Forbid;
                s.TsStatus[Store.Key(u, Store.Week(ch.startDateMls1970.FromMls1970()))] = Math.Max(ch.status, 0);
                return Ok;
            });
            return app;
        }

        static double Meters(Geo g, double lat, double lng)
        {
            double r = Math.PI / 180, a = Math.Sin((lat - g.Lat) * r / 2), b = Math.Sin((lng - g.Lng) * r / 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a * a + Math.Cos(lat * r) * Math.Cos(g.Lat * r) * b * b));
        }
    }
}
