using System;
using Microsoft.SharePoint.Administration;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;


namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// Solution settings for DeleteBrokenListingJob timer
    /// </summary>
    public class DeleteBrokenListingJobSettings: SPPersistedObject
    {
        /// <summary>
        /// Number of times to check for site before deleting its listing
        /// </summary>
        [Persisted]
        public int DeleteBrokenListingNumberScans;

        /// <summary>
        /// Is the job configured and scheduled
        /// </summary>
        [Persisted]
        public bool IsDeleteBrokenListingJobConfigured;
        
        /// <summary>
        /// GUID of the Job definition
        /// </summary>
        [Persisted]
        public Guid JobDefinitionGUID;

        /// <summary>
        /// Constructor
        /// </summary>
		public DeleteBrokenListingJobSettings()
		{
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="parent">Parent object</param>
        /// <param name="id">Guid</param>
		public DeleteBrokenListingJobSettings(string name, SPPersistedObject parent, Guid id) : base(name, parent, id)
		{
		}
    }
}
