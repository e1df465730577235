/*
 * Cache forms of projects and job codes that add a per-user assignment flag; the project form also
 * keeps a last update time and its own job list.
 */
using System;
using System.Collections.Generic;

namespace PelriTra
{
    public class ProjectCacheVM:ProjectVM
    {
        public ProjectCacheVM():base()
        {
            // A new entry stamps LastUpdate with local time, starts unassigned and gets an empty
            // job list.
            LastUpdate = DateTime.Now;
            Assigned2CurrentUser = false;
            Jobs = new List<JobCodeCache>();
        }

        /// <summary>
        /// Runs this() first, so a copied project gets the same defaults; JobCodeCache likewise
        /// copies only Code and Description, leaving ConfirmationRequired false.
        /// </summary>
        public ProjectCacheVM(ProjectVM project):this()
        {
            ProjectId = project.ProjectId;
            Description = project.Description;
        }

        public DateTime LastUpdate { get; set; }
        public bool Assigned2CurrentUser { get; set; }

        public List<JobCodeCache> Jobs { get; set; }
    }
    
    public class JobCodeCache:JobCodeStruct
    {
        public JobCodeCache():base()
        {
            Assigned2CurrentUser = false;
        }

        public JobCodeCache(JobCodeStruct job):this()
        {
            Code = job.Code;
            Description = job.Description;
        }

        public bool Assigned2CurrentUser { get; set; }
    }
}
