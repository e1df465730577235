using Selmevik.WebClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelriTra.DataProviders
{
    /// <summary>
    /// Process-wide cache of the projects and their jobs, and of the internal jobs (project id -1).
    /// A list is fetched from the service the first time it is asked for, for all users or for the
    /// signed-in user alone, and served from the cache after that until forceUpdate is passed or
    /// another sign-in replaces the access token.
    /// </summary>
    public class ProjectJobDataProvider
    {
        static ProjectJobDataProvider _provider;
        public static ProjectJobDataProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    _provider = new ProjectJobDataProvider();
                }
                return _provider;
            }
        }

        List<ProjectCacheVM> projects = new List<ProjectCacheVM>();
        List<JobCodeCache> internalJobs = new List<JobCodeCache>();
        /// <summary>
        /// The lists already fetched: "projects:{forThisUser}" and "jobs:{projectId}:{forThisUser}".
        /// </summary>
        HashSet<string> loaded = new HashSet<string>();
        string token;

        public void SetProjects(List<ProjectVM> list, bool forThisUser)
        {
            CheckUser();
            if (forThisUser)
            {
                projects.ForEach(p => p.Assigned2CurrentUser = false);
            }
            foreach (ProjectVM project in list ?? new List<ProjectVM>())
            {
                ProjectCacheVM cached = projects.FirstOrDefault(p => p.ProjectId == project.ProjectId);
                if (cached == null)
                {
                    cached = new ProjectCacheVM(project);
                    projects.Add(cached);
                }
                cached.Description = project.Description;
                cached.LastUpdate = DateTime.Now;
                cached.Assigned2CurrentUser |= forThisUser;
            }
            loaded.Add("projects:" + forThisUser);
        }

        public void SetInternalJobs(List<JobCodeStruct> list, bool forThisUser)
        {
            CheckUser();
            SetJobs(internalJobs, list, forThisUser);
            loaded.Add(string.Format("jobs:{0}:{1}", -1, forThisUser));
        }

        public async Task<List<ProjectVM>> GetProjects(bool forThisUser, bool forceUpdate = false)
        {
            CheckUser();
            if (forceUpdate || !loaded.Contains("projects:" + forThisUser))
            {
                SetProjects(await MelroRia.Client.GetProjectsAsync(forThisUser), forThisUser);
            }
            return projects.Where(p => !forThisUser || p.Assigned2CurrentUser).Cast<ProjectVM>().ToList();
        }

        public async Task<List<JobCodeStruct>> GetJobs(int projectId = -1, bool forThisUser = true, bool forceUpdate = false)
        {
            CheckUser();
            List<JobCodeCache> jobs = projectId == -1 ? internalJobs : projects.Where(p => p.ProjectId == projectId).Select(p => p.Jobs).FirstOrDefault();
            string key = string.Format("jobs:{0}:{1}", projectId, forThisUser);
            if (jobs == null)
            {
                // A project that is not cached yet: its jobs are passed on as they come.
                return await MelroRia.Client.GetJobCodesAsync(projectId, forThisUser);
            }
            if (forceUpdate || !loaded.Contains(key))
            {
                SetJobs(jobs, await MelroRia.Client.GetJobCodesAsync(projectId, forThisUser), forThisUser);
                loaded.Add(key);
            }
            return jobs.Where(j => !forThisUser || j.Assigned2CurrentUser).Cast<JobCodeStruct>().ToList();
        }

        void SetJobs(List<JobCodeCache> jobs, List<JobCodeStruct> list, bool forThisUser)
        {
            if (forThisUser)
            {
                jobs.ForEach(j => j.Assigned2CurrentUser = false);
            }
            foreach (JobCodeStruct job in list ?? new List<JobCodeStruct>())
            {
                JobCodeCache cached = jobs.FirstOrDefault(j => j.Code == job.Code);
                if (cached == null)
                {
                    cached = new JobCodeCache(job);
                    jobs.Add(cached);
                }
                cached.Description = job.Description;
                cached.ConfirmationRequired = job.ConfirmationRequired;
                cached.Assigned2CurrentUser |= forThisUser;
            }
        }

        /// <summary>
        /// A new sign-in (a new access token) may be another user, so the cache starts again.
        /// </summary>
        void CheckUser()
        {
            if (token != Utilities.ServerAccessToken)
            {
                token = Utilities.ServerAccessToken;
                projects.Clear();
                internalJobs.Clear();
                loaded.Clear();
            }
        }
    }
}
