/*
 * Wraps the mobile client's calls to the employee REST API behind one lazily created singleton. A
 * typical call runs Utilities.StartRequest, builds an absolute URL with Utilities.CreateURL or
 * CreateURLPaginationFilter, and opens a short-lived HttpClient that carries either the
 * X-AccessToken header or the login headers. On a success status it sets Utilities.IsOkRequest and
 * deserializes the body. A login has to succeed first, because it stores the access token,
 * handshake, permissions and user data that later calls read from Utilities and Globals. Most
 * methods pass failures to Utilities.WorkWithResponseException and rethrow them, while several
 * report to the registered IExceptionListener and return null or false instead.
 */
using Selmevik.WebClient;
using PelriTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using Constants = PelriTra.Constants;

namespace Selmevik.WebClient
{
    /// <summary>
    /// Singleton client. The private constructor means the only instance comes from Client, so the
    /// listener and the servers list live for the whole process.
    /// </summary>
    public class MelroRia
    {
        /// <summary>
        /// Backing field for the singleton; it stays null until Client is first read.
        /// </summary>
        static MelroRia _client;
        public static MelroRia Client
        {
            get
            {
                // Created on the first read. Later reads return the same instance, so the listener
                // and the login history in servers carry over between calls.
                if (_client == null)
                {
                    _client = new MelroRia();
                }
                return MelroRia._client;
            }
        }

        /// <summary>
        /// Used as HttpClient.Timeout on every client this class builds. A request that takes
        /// longer than 40 seconds is cancelled with an exception, which then takes the catch path
        /// of the calling method.
        /// </summary>
        const int time_out_seconds = 40;
        /// <summary>
        /// Registered through SetExceptionListener. PostSendPunchAsync, PostSendAuthRequestAsync,
        /// PostAddTimeSheetAsync and PostChangeTimeSheetStatusAsync call it without a null check,
        /// so it is expected to be set before they run. GetGeoPunchListAsync, GetTimeSheetListAsync
        /// and GetNomencsAsync check for null first.
        /// </summary>
        IExceptionListener listener;
        /// <summary>
        /// Absolute base URIs that login has already posted to. PostSendAuthRequestAsync checks it
        /// before following a redirect, which keeps its recursion finite when servers redirect in a
        /// cycle.
        /// </summary>
        List<string> servers = new List<string>();

        /// <summary>
        /// Private, so no code outside the class can create a second instance.
        /// </summary>
        private MelroRia()
        {

        }
        /// <summary>
        /// Replaces any earlier listener; the whole singleton has only one.
        /// </summary>
        public void SetExceptionListener(IExceptionListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Builds the paged employee URL from the search text and page values, then hands it to
        /// GetRequestEmployeesAsync, which appends the filter groups and performs the GET.
        /// </summary>
        public async  Task<List<Employee>> GetEmployeesAsync(List<FilterGroup> filters, string name_or_id,  int page, int maxPerPage)
        {
            string url = Utilities.CreateURLPaginationFilter("/api/employee/ecemployee", name_or_id, page, maxPerPage);
            return await GetRequestEmployeesAsync(filters, url);
        }

        /// <summary>
        /// Shared by GetEmployeesAsync and GetTimeSheetEmployeesAsync. Filter text is joined with
        /// '&amp;', not '?', so the url it receives is treated as already having a query part.
        /// </summary>
        async  Task<List<Employee>> GetRequestEmployeesAsync(List<FilterGroup> filters, string url)
        {
            Utilities.StartRequest();
            // Filters are skipped when the list is null, when it holds only null entries, or when
            // formatting gives an empty string. For example, a list of two nulls adds nothing to
            // the url.
            if (filters != null)
            {
                if (filters.Count(i=>i!= null)>0)
                {
                    string str = Utilities.FormatFilterGroups(filters);
                    if (str != String.Empty)
                    {
                        url += "&" + str;
                    }
                }
            }
            try
            {
                // A fresh client for each call, disposed when the block ends. Its token header is
                // copied from Utilities.ServerAccessToken at this moment.
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        // IsOkRequest is set before the body is read, so a deserialization failure
                        // leaves it true while the exception goes through the catch below.
                        Utilities.IsOkRequest = true;
                        return await res.Content.ReadAsAsync<List<Employee>>();
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                // A non-success status arrives here as the HttpRequestException built by
                // PrintServerError. Network errors and timeouts arrive as their own exception
                // types. Both kinds go through WorkWithResponseException before being rethrown to
                // the caller.
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Fetches time card totals, with TimePeriodDeviation sent as the Desviation query value.
        /// EmployeeId is added only when it is non-empty, so null or "" leaves the parameter out of
        /// the request.
        /// </summary>
        public async Task<PelriTra.TimeCardTotals> GetTimeCarTotalsdAsync(int TimePeriodDeviation, string EmployeeID = null)
        {
            try
            {
                Utilities.StartRequest();
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    // Example: TimePeriodDeviation 2 and EmployeeID "17" produce
                    // CreateURL("/api/employee/timecard") followed by
                    // "?Desviation=2&EmployeeId=17". The id is concatenated without escaping.
                    string url = Utilities.CreateURL("/api/employee/timecard") + String.Format("?Desviation={0}", TimePeriodDeviation);
                    if (!String.IsNullOrEmpty(EmployeeID))
                    {
                        url += "&EmployeeId=" + EmployeeID;
                    }
                    HttpResponseMessage res = await client.GetAsync(url);                    
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return await res.Content.ReadAsAsync<TimeCardTotals>();
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Same flow as GetTimeCarTotalsdAsync against the detailed endpoint, except that
        /// EmployeeID is always sent. A null id becomes an empty "EmployeeID=" value, because
        /// String.Format renders null as empty text.
        /// </summary>
        public async Task<TimecardByShisftsVM> GetDetailedTimecardAsync(int TimePeriodDeviation, string employeeID)
        {
            try
            {
                Utilities.StartRequest();
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    string url = Utilities.CreateURL("/api/employee/detailedtimecard") + String.Format("?Desviation={0}&EmployeeID={1}", TimePeriodDeviation, employeeID);
                    HttpResponseMessage res = await client.GetAsync(url);
                    
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return await res.Content.ReadAsAsync<TimecardByShisftsVM>();
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }


        /// <summary>
        /// Paged who-is-in list. The URL is built here and the request is made by
        /// GetRequestEmployeesInAsync; no filter groups apply to this endpoint.
        /// </summary>
        public async Task<List<EmployeeDayStatusVM>> GetEmployeesInAsync(string name_or_id, int page, int maxPerPage)
        {
            string url = Utilities.CreateURLPaginationFilter("/api/employee/ecwhoisin", name_or_id, page, maxPerPage);
            return await GetRequestEmployeesInAsync(url);
        }

        /// <summary>
        /// Plain GET with the shared success and failure handling. Unlike GetRequestEmployeesAsync,
        /// it calls StartRequest inside the try.
        /// </summary>
        async Task<List<EmployeeDayStatusVM>> GetRequestEmployeesInAsync(string url)
        {
            try
            {
                Utilities.StartRequest();
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return await res.Content.ReadAsAsync<List<EmployeeDayStatusVM>>();
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Posts a clock punch and returns the geolocation data from the response, or null.
        /// Exceptions are handed to the listener instead of being rethrown, and a non-success
        /// status just leaves the result null.
        /// </summary>
        public async Task<GeolocationContainer> PostSendPunchAsync(Punch punch)
        {
            Utilities.StartRequest();
            // Reset before every punch so an out-of-range result from an earlier punch does not
            // carry over. Only a 406 response below sets it again.
            Utilities.PunchOutOfRange = false;
            HttpClient client = this.GetHttpClientWithToken();
            GeolocationContainer container = null;
            using (client)
            {
                try
                {
                    var res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/clocking"), punch);
                    if (res.IsSuccessStatusCode)
                    {
                        container = await res.Content.ReadAsAsync<GeolocationContainer>();
                        Utilities.IsOkRequest = true;
                    }
                    // A 406 Not Acceptable response is mapped to the out-of-range state in
                    // PunchOutOfRange and ErrorOcurred. Callers read those flags instead of
                    // catching an exception. The return value is still null, because 406 is not a
                    // success status.
                    if (res.StatusCode == HttpStatusCode.NotAcceptable)
                    {
                        Utilities.PunchOutOfRange = true;
                        Utilities.ErrorOcurred = ErrorTypes.PunchOutOfRange;
                    }
                }
                catch (Exception e)
                {
                    listener.ExceptionRecived(e);
                }
            }
            // Null when the post threw, returned a non-success status, or returned an empty body.
            return container;
        }

        /// <summary>
        /// Logs in with a stored device id and handshake sent as headers, against the server
        /// currently set in Utilities (CreateURL with an empty path). The result comes from
        /// PostSendAuthRequestAsync; anything thrown there goes through WorkWithResponseException
        /// and is rethrown.
        /// </summary>
        public async Task<bool> PostAutenticateAsync(string phoneID, string handShake)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // BaseAddress has to be set, because PostSendAuthRequestAsync posts a relative
                    // path and records this address in servers.
                    client.BaseAddress = new Uri(Utilities.CreateURL(String.Empty));
                    client.DefaultRequestHeaders.Add("X-MobileId", phoneID);
                    client.DefaultRequestHeaders.Add("X-MobileHandShake", handShake);
                    client.Timeout = TimeSpan.FromSeconds(time_out_seconds);
                    return await PostSendAuthRequestAsync(client);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Credential login. Company, user and password are joined as "company:user:password",
        /// UTF-8 encoded and base64 encoded into a Basic Authorization header; "c","u","p" become
        /// the text "c:u:p" before encoding. A colon inside any part is not escaped.
        /// </summary>
        public async Task<bool> PostAutenticateAsync(string companyName, string userName, string password, string phoneID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Utilities.CreateURL(String.Empty));
                    client.DefaultRequestHeaders.Add("X-MobileId", phoneID);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                        "Basic",
                        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                            string.Format("{0}:{1}:{2}", companyName, userName, password))));
                    // Same 40-second limit as token clients; this client is built by hand because
                    // it carries login headers instead of X-AccessToken.
                    client.Timeout = TimeSpan.FromSeconds(time_out_seconds);
                    return await PostSendAuthRequestAsync(client);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Sends the login POST and interprets the reply. It records the base address, posts an
        /// empty body to /api/employee/login, then branches on the status. 404 means redirect,
        /// success means store the session data, 401 means read a login error, and any other status
        /// marks the token invalid. Transport exceptions are passed to the listener and the method
        /// returns false.
        /// </summary>
        private async Task<bool> PostSendAuthRequestAsync(HttpClient client)
        {
            // The address is recorded before posting, so a later redirect back to it is detected
            // as a loop.
            if (!servers.Contains(client.BaseAddress.AbsoluteUri))
            {
                servers.Add(client.BaseAddress.AbsoluteUri);
            }

            Utilities.StartRequest();
            HttpResponseMessage res = null;
            bool success = false;
            try
            {
                // The path begins with '/', so it replaces any path in BaseAddress instead of
                // being appended to it.
                res = await client.PostAsync("/api/employee/login", new StringContent(String.Empty));
            }
            catch (Exception e)
            {
                listener.ExceptionRecived(e);
            }
            if (res != null)
            {
                // A 404 names the next server in X-Mobile-Redirect. If the header is missing,
                // GetValues throws, and the exception reaches the public login method's catch.
                if (res.StatusCode == HttpStatusCode.NotFound)
                {
                    string newUrl = res.Headers.GetValues("X-Mobile-Redirect").First();

                    // The redirect target becomes the global server address. From here on,
                    // CreateURL builds URLs for that server, both for the retry and for every
                    // later request.
                    Utilities.ServerIPAddress = newUrl;
                    // Loop guard. For example, servers holds A, and A redirects to B; B is not in
                    // the list, so the method recurses and adds B. If B then redirects to A, A is
                    // found and the call returns false, with ServerIPAddress left pointing at A.
                    if (servers.Contains(new Uri(Utilities.CreateURL(String.Empty)).AbsoluteUri))
                    {
                        return false;
                    }
                    // A client that has sent a request cannot change its BaseAddress, so a new one
                    // carries X-MobileId and either the handshake or Basic credentials unchanged.
                    using HttpClient redirected = new HttpClient { BaseAddress = new Uri(Utilities.CreateURL(String.Empty)), Timeout = client.Timeout };
                    // Copies every default header, including X-MobileId and either
                    // X-MobileHandShake or Authorization, so the retry authenticates the same way
                    // as the first attempt.
                    foreach (var h in client.DefaultRequestHeaders)
                        redirected.DefaultRequestHeaders.TryAddWithoutValidation(h.Key, h.Value);
                    // Recursive call, whose own branches update the session state. NewServerFound
                    // is raised with the redirect value only when the retry succeeds.
                    if (await PostSendAuthRequestAsync(redirected))
                    {
                        if (NewServerFound != null)
                        {
                            NewServerFound(newUrl);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (res.IsSuccessStatusCode)
                {
                    // The handshake header is optional. FirstOrDefault returns a default pair
                    // whose Key is null, so a missing header sets HandShake to null.
                    var header = res.Headers.FirstOrDefault(x => x.Key == "X-MobileHandShake");

                    Utilities.HandShake = !String.IsNullOrEmpty(header.Key) ? header.Value.First() : null;
                    // X-AccessToken and X-DisplaySetting are required. If either is absent, the
                    // default pair has a null Value, First() throws, and the login stops before
                    // IsOkRequest or the user data are set.
                    Utilities.ServerAccessToken = res.Headers.FirstOrDefault(x => x.Key == "X-AccessToken").Value.First();
                    Utilities.Permissions = res.Headers.FirstOrDefault(x => x.Key == "X-DisplaySetting").Value.First();
                    var scheduleHeaderKey = res.Headers.FirstOrDefault(x => x.Key == "X-AdvanceScheduling");
                    // The flag is read from X-AdvanceScheduling by HasEWFM, which treats a missing
                    // header as false.
                    Utilities.HasEWFM = HasEWFM(scheduleHeaderKey);
                    Utilities.IsOkRequest = true;
                    // Computed once here, after Permissions is assigned. The cached value later
                    // decides whether GetClockInOutInitalInfoAsync loads projects or internal
                    // jobs.
                    Utilities.JobTrackingByProject = Utilities.HasPermition(Constants.PrivilegeTypeEnum.JobTrackingByProject);
                    Globals.LoggedInUserData = await res.Content.ReadAsAsync<UserInfo>();
                    // Login counts as successful only if the body deserializes to a non-null
                    // UserInfo. An empty body returns false, even though the session headers above
                    // were already stored.
                    success = Globals.LoggedInUserData != null;
                }
                else if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 body is read as ErrorDescription and its message is mapped to
                    // LoginErrorType; success stays false.
                    ErrorDescription error = await res.Content.ReadAsAsync<ErrorDescription>();
                    Utilities.LoginErrorType = Utilities.GetLoginErrorType(error.Message);
                }
                else
                {
                    // Any other status, such as 403 or 500, sets InvalidToken and the method
                    // returns false.
                    Utilities.InvalidToken = true;
                }
            }
            return success;
        }

        #region Get Absences Request List

        /// <summary>
        /// Paged list of absence requests awaiting approval. Filter groups are appended under the
        /// same rule as GetRequestEmployeesAsync, written here as one expression: at least one
        /// non-null group, and non-empty formatted text.
        /// </summary>
        public async Task<List<AbsenceRequestListVM>> GetAbsencesRequestsListAsync(List<FilterGroup> filters, string name_or_id, int page, int maxPerPage)
        {
            string url = Utilities.CreateURLPaginationFilter("/api/employee/ecabsencerequestsapprove", name_or_id, page, maxPerPage);
            string str = filters != null && filters.Count(i => i != null) > 0 ? Utilities.FormatFilterGroups(filters) : String.Empty;
            if (str != String.Empty)
            {
                url += "&" + str;
            }
            return await GetRequestAbsencesRequestsListAsync(url);
        }

        /// <summary>
        /// GET with the shared handling: a non-success status throws through PrintServerError and
        /// WorkWithResponseException.
        /// </summary>
        async Task<List<AbsenceRequestListVM>> GetRequestAbsencesRequestsListAsync(string url)
        {
            try
            {
                Utilities.StartRequest();
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return await res.Content.ReadAsAsync<List<AbsenceRequestListVM>>();
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Posts a status decision for one absence request. It returns true on success and throws
        /// otherwise, so it never returns false.
        /// </summary>
        public async Task<bool> PostAbsencesRequestsApproveAsync(AbsenceStatusVM absense)
        {
            try
            {
                Utilities.StartRequest();
                string url = Utilities.CreateURL("/api/employee/ecabsencerequestsapprove");
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.PostAsJsonAsync(url, absense);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return true;
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        #endregion

        #region Add Time
        
        /// <summary>
        /// Add-time employee lookup. It works like GetRequestEmployeesAsync but also appends the
        /// project ids that Utilities.GetProjectsID pulls from the filters, and only when that text
        /// is non-empty.
        /// </summary>
        async Task<List<Employee>>  GetRequestEmployeesAddTimeAsync(List<FilterGroup> filters, string url)
        {
            Utilities.StartRequest();
            if (filters != null)
            {
                if (filters.Count(i => i != null) > 0)
                {
                    string str = Utilities.FormatFilterGroups(filters);
                    if (str != String.Empty)
                    {
                        url += "&" + str;
                    }
                    // Runs only inside the non-null-filters branch, so a null or all-null list
                    // sends no project ids either.
                    string str2 = Utilities.GetProjectsID(filters);
                    if (!String.IsNullOrEmpty(str2))
                    {
                        url += "&" + str2;
                    }
                }
            }
            try
            {
                using (HttpClient httpClient = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await httpClient.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return await res.Content.ReadAsAsync<List<Employee>>();
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

 

        /// <summary>
        /// Paged add-time employee list built from the search text and page values. Failures from
        /// the helper are handled there and then handled again by this catch before being rethrown.
        /// </summary>
        public async Task<List<Employee>> GetEmployeesAddTimeAsync(List<FilterGroup> filters, string name_or_id, int page, int maxPerPage)
        {
            try
            {
                string url = Utilities.CreateURLPaginationFilter("/api/employee/addtime", name_or_id, page, maxPerPage);
                return await GetRequestEmployeesAddTimeAsync(filters, url);
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Overload that asks for all matching ids with AllIds=true instead of a page. The '?' is
        /// added here, so the helper's '&amp;'-joined filters attach as more query parameters.
        /// </summary>
        public async Task<List<Employee>>GetEmployeesAddTimeAsync(List<FilterGroup> filters)
        {
            try 
	        {
            string allIds = "AllIds=true";    
            string url = Utilities.CreateURL("/api/employee/addtime") + "?" + allIds;
            return await GetRequestEmployeesAddTimeAsync(filters,url);
            }
            catch (Exception e)
	        {
                Utilities.WorkWithResponseException(e);
                throw e;
	        }
        }

        /// <summary>
        /// Converts the chosen date ranges into request.Dates before posting, which changes the
        /// caller's request object. A non-success status throws through PrintServerError.
        /// </summary>
        public async Task<bool> PostCreatedAbsenceRequestAsync(AbsencesRequest request, List<TimeRange> dateRanges)
        {
            try
            {
                Utilities.StartRequest();
                Utilities.PunchOutOfRange = false;
                request.Dates = Utilities.ConvertDateRangesToDates(dateRanges);
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    var res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/ecpto"), request);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return true;
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Uploads the profile image as JSON. The JSON formatter writes a byte[] as a base64
        /// string.
        /// </summary>
        public async Task<bool> PostSendImageToServerAsync(byte[] image)
        {
            try
            {
                Utilities.StartRequest();
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    var res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/ecimageprofile"), image);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return true;
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// The server replies with a long that Converters.FromMls1970 turns into a DateTime.
        /// IsOkRequest is set only after the conversion succeeds.
        /// </summary>
        public async Task<DateTime> GetServerDateTimeAsync()
        {
            try
            {
                Utilities.StartRequest();
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    string url = Utilities.CreateURL("/api/employee/timeserver");
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        DateTime serverDateTime = Converters.FromMls1970(await res.Content.ReadAsAsync<long>());
                        Utilities.IsOkRequest = true;
                        return serverDateTime;
                    }
                    else
                        throw this.PrintServerError(res);
                }

            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Requests filter lists, with each boolean sent as its own query flag. Booleans format as
        /// "True" or "False", so (true, false, true) gives
        /// "?filterdepartments=True&amp;filterjobs=False&amp;filterpositions=True".
        /// </summary>
        public async Task<FilterReceiver> GetAllEmployeeFiltersAsync (bool department, bool jobs, bool position)
        {
            
            Utilities.StartRequest();
            HttpClient client = this.GetHttpClientWithToken();
            // A non-success status returns this empty FilterReceiver, not null and not an
            // exception.
            FilterReceiver filtersReceived = new FilterReceiver();
            string url = Utilities.CreateURL("/api/employee/filterprovider") +
                string.Format("?filterdepartments={0}&filterjobs={1}&filterpositions={2}", department, jobs, position);
            try
            {
                using (client)
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        filtersReceived = await res.Content.ReadAsAsync<FilterReceiver>();
                        Utilities.IsOkRequest = true;
                    }
                }
                return filtersReceived;
            }
            catch (Exception e)
            {
               // Exceptions here are rethrown without going through WorkWithResponseException.
               throw e;
            }
            
        }

        /// <summary>
        /// Posts a manual time entry. A ProjectId of -1 is rewritten to 0 before posting, and the
        /// change is made on the caller's object.
        /// </summary>
        public async Task<bool> PostAddTimeAsync(AddTime addTime)
        {
            try
            {
                Utilities.StartRequest();
                if (addTime.PunchDetails.ProjectId == -1)
                {
                    addTime.PunchDetails.ProjectId = 0;
                }
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    var res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/addtime"), addTime);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return true;
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }
        #endregion

        #region Timecard
        /// <summary>
        /// Changes a time card's status for a range given as milliseconds since 1970. IsEmployee is
        /// derived from the role. Returns the updated time card, or null on a non-success status or
        /// on any exception; the exception is passed to WorkWithResponseException but not rethrown.
        /// </summary>
        public async Task<TimecardByShisftsVM> PostChangeTimecardStatusAsync(long startDate, long endDate,
            int status, string note, ENUserRole userRole, string employeeID)
        {
            TimecardByShisftsVM timecardUpdated = null;
            try
            {
                Utilities.StartRequest();
                TimecardStatusChanger changer = new TimecardStatusChanger
                {
                    startDateMls1970 = startDate,
                    endDateMls1970 = endDate,
                    status = status,
                    Notes = note,
                    IsEmployee = userRole == ENUserRole.Employee,
                    EmployeeID = employeeID,
                };
                Utilities.PunchOutOfRange = false;
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    var res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/timecard"), changer);
                    if (res.IsSuccessStatusCode)
                    {
                        timecardUpdated = await res.Content.ReadAsAsync<TimecardByShisftsVM>();
                        Utilities.IsOkRequest = true;
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
            }
            return timecardUpdated;
        }

        #endregion

        #region Clocking
        /// <summary>
        /// Loads the clock-in screen data and, on success, pushes it into shared state.
        /// Utilities.Jobs gets the job list, and the project/job provider gets either the projects
        /// or the internal jobs, depending on the JobTrackingByProject flag set at login.
        /// </summary>
        public async Task<ClockInOutInfo> GetClockInOutInitalInfoAsync()
        {
            // This initial empty instance is never returned: success returns the parsed value and
            // failure throws.
            ClockInOutInfo clockIno = new ClockInOutInfo();
            
            try
            {
                Utilities.StartRequest();
                string url = Utilities.CreateURL("/api/employee/clocking");
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        clockIno = await res.Content.ReadAsAsync<ClockInOutInfo>();

                        Utilities.Jobs = clockIno.Jobs;
                        if (Utilities.JobTrackingByProject)
                        {
                            // The second argument is passed as true both here and for
                            // SetInternalJobs, so both branches call the provider the same way.
                            PelriTra.DataProviders.ProjectJobDataProvider.Provider.SetProjects(clockIno.Projects, true);
                        }
                        else
                        {
                            PelriTra.DataProviders.ProjectJobDataProvider.Provider.SetInternalJobs(clockIno.Jobs, true);
                        }
                        Utilities.IsOkRequest = true;
                        return clockIno;
                    }

                    else
                        throw this.PrintServerError(res);
                }

            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

         
         /// <summary>
         /// Same pattern against the travel-time endpoint. The result is returned without updating
         /// Utilities.Jobs or the provider.
         /// </summary>
         public async Task<ClockInOutInfo> GetClockInOutInitalInfoTravelTimeAsync()
        {
            ClockInOutInfo clockIno = new ClockInOutInfo();
            
            try
            {
                Utilities.StartRequest();
                string url = Utilities.CreateURL("/api/employee/traveltime");
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        clockIno = await res.Content.ReadAsAsync<ClockInOutInfo>();
                        Utilities.IsOkRequest = true;
                        return clockIno;
                    }

                    else
                        throw this.PrintServerError(res);
                }

            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

         /// <summary>
         /// forThisUser is sent as ProjectsByUser=True or ProjectsByUser=False.
         /// </summary>
         public async Task<List<ProjectVM>> GetProjectsAsync(bool forThisUser)
         {
             try
             {
                 Utilities.StartRequest();
                 string url = Utilities.CreateURL("/api/employee/projectprovider");
                 url = string.Format("{0}?ProjectsByUser={1}",url, forThisUser);
                 using (HttpClient client = this.GetHttpClientWithToken())
                 {
                     HttpResponseMessage res = await client.GetAsync(url);
                     if (res.IsSuccessStatusCode)
                     {
                         List<ProjectVM> projects = await res.Content.ReadAsAsync<List<ProjectVM>>();
                         Utilities.IsOkRequest = true;
                         return projects;
                     }

                     else
                         throw this.PrintServerError(res);
                 }

             }
             catch (Exception e)
             {
                 Utilities.WorkWithResponseException(e);
                 throw e;
             }
         }


         /// <summary>
         /// Example: projectId 5 and forThisUser true give "?ProjectId=5&amp;JobsByUser=True". The
         /// result is assigned only on success, since any other path throws before the return.
         /// </summary>
         public async Task<List<JobCodeStruct>> GetJobCodesAsync(int projectId, bool forThisUser)
         {          
             try
             {
                 Utilities.StartRequest();
                 string url = Utilities.CreateURL("/api/employee/jobprovider");
                 url = string.Format("{0}?ProjectId={1}&JobsByUser={2}", url, projectId, forThisUser);
                 using (HttpClient client = this.GetHttpClientWithToken())
                 {
                     HttpResponseMessage res = await client.GetAsync(url);
                     List<JobCodeStruct> result;
                     if (res.IsSuccessStatusCode)
                     {
                         result = await res.Content.ReadAsAsync<List<JobCodeStruct>>();
                         Utilities.IsOkRequest = true;
                     }
                     else
                         throw this.PrintServerError(res);

                     return result;
                 }
             }
             catch (Exception e)
             {
                 Utilities.WorkWithResponseException(e);
                 throw e;
             }
         }       
        #endregion

        #region Schedule
        /// <summary>
        /// The dates are sent in ISO form through Converters.DateTimeToISO. The result is sorted by
        /// StartDateTime, and because LINQ OrderBy is stable, entries with equal starts keep the
        /// server's order.
        /// </summary>
        public async  Task<List<ScheduleReceiver>> GetScheduleAsync(DateTime startDate, DateTime endDate)
        {
            try
            {
                Utilities.StartRequest();
                string url = string.Format("{0}?StartDate={1}&EndDate={2}", Utilities.CreateURL("/api/employee/ecschedule"),
                    Converters.DateTimeToISO(startDate), Converters.DateTimeToISO(endDate));
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        List<ScheduleReceiver> received = await res.Content.ReadAsAsync<List<ScheduleReceiver>>();
                        Utilities.IsOkRequest = true;                         
                        return received.OrderBy(s => s.StartDateTime).ToList();
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Fetches the absence types offered for time-off requests, from the same endpoint
        /// PostCreatedAbsenceRequestAsync posts to.
        /// </summary>
        public async Task<List<PtoVM>> GetPtoAbsenceTypesAsync()
        {
            try
            {
                Utilities.StartRequest();
                string url = Utilities.CreateURL("/api/employee/ecpto");
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        List<PtoVM> received = await res.Content.ReadAsAsync<List<PtoVM>>();
                        Utilities.IsOkRequest = true;
                        return received;
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }

        }

        /// <summary>
        /// Fetches the current user's absence history; a non-success status throws through
        /// PrintServerError.
        /// </summary>
        public async Task<List<AbsencesRequest>> GetPtoHistoryAsync()
        {
            List<AbsencesRequest> absencesHistory;
            try
            {
                Utilities.StartRequest();
                string url = Utilities.CreateURL("/api/employee/ecptohistory");
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        absencesHistory = await res.Content.ReadAsAsync<List<AbsencesRequest>>();
                        Utilities.IsOkRequest = true;
                        return absencesHistory;
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }
        #endregion
        /// <summary>
        /// Posts a batch of time card log edits in one request. It returns true on success and
        /// throws otherwise.
        /// </summary>
        public async Task<bool> PostTimecardEditAsync(TimecardLogBulkEditVM[] logs)
        {
            try
            {
                Utilities.StartRequest();
                Utilities.PunchOutOfRange = false;
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    HttpResponseMessage res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/timecardedit"), logs);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return true;
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        #region GeoPunch
        /// <summary>
        /// Posts the filter and returns the parsed GeoPunchVM, or null. The body is read after the
        /// client's using block ends; this works because the send buffers the whole response by
        /// default.
        /// </summary>
        public async Task<GeoPunchVM> GetGeoPunchListAsync(GeopunchFilter filter)
        {
            GeoPunchVM geoPunch = null;

            Utilities.StartRequest();
            string url = Utilities.CreateURL("/api/employee/ecgeopunch");
            HttpResponseMessage httpRes = null;
            try
            {
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    httpRes = await client.PostAsJsonAsync(url, filter);
                }

            }
            catch (Exception e)
            {
                // Exceptions are reported and not rethrown, so the caller only sees a null result.
                Utilities.WorkWithResponseException(e);
                if (listener != null)
                {
                    listener.ExceptionRecived(e);
                }
            }
            // A non-success status yields null without any error report or IsOkRequest change.
            if (httpRes != null && httpRes.IsSuccessStatusCode)
            {
                geoPunch = await httpRes.Content.ReadAsAsync<GeoPunchVM>();
                Utilities.IsOkRequest = true;
            }
            return geoPunch;
        }
        #endregion

        #region Timesheet
        /// <summary>
        /// The userid and desviation values from the filter go into the query without escaping.
        /// Null, failure and non-success handling match GetGeoPunchListAsync.
        /// </summary>
        public async Task<TimeSheetVM> GetTimeSheetListAsync(TimeSheetFilter filter)
        {
            TimeSheetVM timeSheet = null;

            Utilities.StartRequest();
            string url = Utilities.CreateURL("/api/employee/ectimesheet");
            url += string.Format("?userid={0}&desviation={1}", filter.userid, filter.desviation);
            HttpResponseMessage httpRes = null;
            try
            {
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    httpRes = await client.GetAsync(url);
                }

            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                if (listener != null)
                {
                    listener.ExceptionRecived(e);
                }
            }
            if (httpRes != null && httpRes.IsSuccessStatusCode)
            {
                timeSheet = await httpRes.Content.ReadAsAsync<TimeSheetVM>();
                Utilities.IsOkRequest = true;
            }
            return timeSheet;
        }

        /// <summary>
        /// Posts the filter as JSON and returns the list, or null on an exception or a non-success
        /// status.
        /// </summary>
        public async Task<List<NomencVM>> GetNomencsAsync(NomencFilter nomencFilter)
        {
            List<NomencVM> nomencList = null;

            Utilities.StartRequest();
            string url = Utilities.CreateURL("/api/employee/ecnomencprovider");
            HttpResponseMessage httpRes = null;
            try
            {
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    httpRes = await client.PostAsJsonAsync(url, nomencFilter);
                }

            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                if (listener != null)
                {
                    listener.ExceptionRecived(e);
                }
            }
            if (httpRes != null && httpRes.IsSuccessStatusCode)
            {
                nomencList = await httpRes.Content.ReadAsAsync<List<NomencVM>>();
                Utilities.IsOkRequest = true;
            }
            return nomencList;
        }

        /// <summary>
        /// Returns true only on a success status. A non-success status returns false with no
        /// report; an exception goes to WorkWithResponseException and the listener, then returns
        /// false.
        /// </summary>
        public async Task<bool> PostAddTimeSheetAsync(TimeSheetVM timeshet)
        {
            Utilities.StartRequest();
            HttpClient client = this.GetHttpClientWithToken();

            try
            {
                using (client)
                {
                    var res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/ectimesheet"), timeshet);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                listener.ExceptionRecived(e);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reuses GetRequestEmployeesAsync with the timesheet employee URL from Constants.URLs, so
        /// filter handling matches GetEmployeesAsync.
        /// </summary>
        public async Task<List<Employee>> GetTimeSheetEmployeesAsync(List<FilterGroup> filters, string searchQuery, int currentPage, int pageSize)
        {
            string url = Utilities.CreateURLPaginationFilter(Constants.URLs.EmployeeTimeSheetURL, searchQuery, currentPage, pageSize);
            return await GetRequestEmployeesAsync(filters, url);
        }

        /// <summary>
        /// IsEmployee is always sent, and EmployeeId only when non-empty. Example: Desviation 1,
        /// IsEmployee true and no id give "?Desviation=1&amp;IsEmployee=True".
        /// </summary>
        public async Task<TimeCardTotals> GetTimeSheetTotalsdAsync(TimeSheetTotalFilter filter)
        {
            try
            {
                Utilities.StartRequest();
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    string url = Utilities.CreateURL("/api/employee/ectimesheettotal");
                    url += string.Format("?Desviation={0}", filter.Desviation);
                    url += string.Format("&IsEmployee={0}", filter.IsEmployee);
                    if (!String.IsNullOrEmpty(filter.EmployeeId))
                    {
                        url += string.Format("&EmployeeId={0}", filter.EmployeeId);
                    }
                    HttpResponseMessage res = await client.GetAsync(url);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return await res.Content.ReadAsAsync<TimeCardTotals>();
                    }
                    else
                        throw this.PrintServerError(res);
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
        }

        /// <summary>
        /// Same changer payload as PostChangeTimecardStatusAsync, posted to the timesheet approval
        /// endpoint. It returns false on failure instead of throwing.
        /// </summary>
        public async Task<bool> PostChangeTimeSheetStatusAsync(long startDate, long endDate,
            int status, string note, ENUserRole userRole, string employeeID, string emailBodyTemplate, string emailSubjectTemplate)
        {
            Utilities.StartRequest();
            TimecardStatusChanger changer = new TimecardStatusChanger
            {
                startDateMls1970 = startDate,
                endDateMls1970 = endDate,
                status = status,
                Notes = note,
                IsEmployee = userRole == ENUserRole.Employee,
                EmployeeID = employeeID,
            };
            // Only a DisapprovedByManager status carries the email templates; for other statuses
            // those fields stay unset on the changer.
            if (status == (int)ENTimecardStatus.DisapprovedByManager)
            {
                changer.EmailBodyTemplate = emailBodyTemplate;
                changer.EmailSubjetTemplate = emailSubjectTemplate;
            }
            Utilities.PunchOutOfRange = false;

            HttpClient client = this.GetHttpClientWithToken();

            try
            {
                using (client)
                {
                    var res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/ectimesheetapproval"), changer);
                    if (res.IsSuccessStatusCode)
                    {
                        Utilities.IsOkRequest = true;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                listener.ExceptionRecived(e);
                return false;
            }
            return false;
        }




        #endregion

        #region Generic
        /// <summary>
        /// Builds an exception describing a failed response, from the request text, the status name
        /// and the body, but does not throw it. .Result waits synchronously for the body text.
        /// </summary>
        private Exception PrintServerError(HttpResponseMessage res)
        {
            string status = res.StatusCode.ToString();
            var content = res.Content.ReadAsStringAsync().Result;
            string request = res.RequestMessage.ToString();
            var error = new HttpRequestException(String.Format("MelroRia Server Error: {0}\nStatus Code:{1}\nMessage:{2}\n", request, status, content));
            // Utilities.WorkWithResponseException reads the status from here.
            error.Data["StatusCode"] = res.StatusCode;
            return error;
        }

        /// <summary>
        /// Raised by PostSendAuthRequestAsync with the redirect value after a redirected login
        /// succeeds. It is a public delegate field, so assigning it replaces any earlier handler.
        /// </summary>
        public Action<string> NewServerFound;
        /// <summary>
        /// The caller owns and disposes the returned client. The token header reflects
        /// ServerAccessToken at creation, so a login that changes the token only affects clients
        /// created afterwards.
        /// </summary>
        private HttpClient GetHttpClientWithToken()
        {
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("X-AccessToken", Utilities.ServerAccessToken);
            client.Timeout = TimeSpan.FromSeconds(time_out_seconds);
            return client;
        }

        /// <summary>
        /// Exchanges a request id and code for a session with a GET to the given url. The two
        /// parameters are appended directly, so url has to end with '?' or '&amp;' already. Only
        /// code is escaped: url ".../x?", requestId 7 and code "a b" give
        /// ".../x?requestId=7&amp;code=a%20b".
        /// </summary>
        public async Task<UserInfo> GetAppTokenForMe(string requestId, string code, string url, string phoneID)
        {
            Utilities.StartRequest();
            string newUrl = url + string.Format("requestId={0}&code={1}", requestId, Uri.EscapeDataString(code));
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-MobileId", phoneID);
                    client.Timeout = TimeSpan.FromSeconds(time_out_seconds);
                    HttpResponseMessage res = await client.GetAsync(newUrl);

                    // On success it stores the same session values as the login path and returns
                    // the parsed UserInfo, which can be null if the body is empty.
                    if (res != null && res.IsSuccessStatusCode)
                    {
                        var header = res.Headers.FirstOrDefault(x => x.Key == "X-MobileHandShake");
                        Utilities.HandShake = !String.IsNullOrEmpty(header.Key) ? header.Value.First() : null;
                        Utilities.ServerAccessToken = res.Headers.FirstOrDefault(x => x.Key == "X-AccessToken").Value.First();
                        Utilities.Permissions = res.Headers.FirstOrDefault(x => x.Key == "X-DisplaySetting").Value.First();
                        var scheduleHeaderKey = res.Headers.FirstOrDefault(x => x.Key == "X-AdvanceScheduling");
                        Utilities.HasEWFM = HasEWFM(scheduleHeaderKey);
                        Utilities.IsOkRequest = true;
                        Utilities.JobTrackingByProject = Utilities.HasPermition(Constants.PrivilegeTypeEnum.JobTrackingByProject);
                        Globals.LoggedInUserData = await res.Content.ReadAsAsync<UserInfo>();
                        
                        return Globals.LoggedInUserData;
                    }
                    else if (res.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        ErrorDescription error = await res.Content.ReadAsAsync<ErrorDescription>();
                        Utilities.LoginErrorType = Utilities.GetLoginErrorType(error.Message);
                    }
                    else
                    {
                        // Any failure status other than 401 is mapped to
                        // ENLoginError.unauthorized, and the method falls through to return null.
                        Utilities.LoginErrorType = ENLoginError.unauthorized;
                    }
                }

            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
            return null;
        }

        /// <summary>
        /// Posts the code, wrapped in a TokenRequest, using the current access token. Returns the
        /// SsoToken, or null on a non-success status, and does not set IsOkRequest.
        /// </summary>
        public async Task<SsoToken> GetAutenticationTokenForEWFM(string code)
        {
            Utilities.StartRequest();
            HttpResponseMessage res = null;
            SsoToken token = null;
            try
            {
                using (HttpClient client = this.GetHttpClientWithToken())
                {
                    var tokenRequest = new TokenRequest { HashCode = code };
                    res = await client.PostAsJsonAsync(Utilities.CreateURL("/api/employee/SSOToECScheduling"), tokenRequest);
                    if (res != null && res.IsSuccessStatusCode)
                    {
                        token = await res.Content.ReadAsAsync<SsoToken>();
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.WorkWithResponseException(e);
                throw e;
            }
            return token;
        }

        /// <summary>
        /// True only when the header exists and one of its values equals bool.TrueString ("True"),
        /// compared case-sensitively. A missing header gives a default pair with a null Value, so
        /// the result is false.
        /// </summary>
        private bool HasEWFM(KeyValuePair<string, IEnumerable<string>> keyValuePair)
        {
            return (keyValuePair.Value != null) && (keyValuePair.Value.Contains<string>(bool.TrueString));
        }

        #endregion Generic
    }
}
