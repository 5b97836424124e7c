using System;
using System.Collections.Generic;

namespace BelveNex.AMTA.Managers
{
    /// <summary>
    /// Used as a serializable carrier in the query call
    /// </summary>
    public class ScheduledRunDatesInfo
    {
        #region Public Properties

        /// <summary>
        /// Gets an identifier that indicates which Computer's scheduled run dates are being queried
        /// </summary>
        /// <value>The computer ID.</value>
        public string ComputerID { get; private set; }

        /// <summary>
        /// Gets or sets an inclusive beginning date-time to use as the start date for the query.
        /// </summary>
        /// <value>The begin date.</value>
        public DateTime BeginDate { get; set; }

        /// <summary>
        /// Gets or sets an exclusive end date-time to use as the end date for the query.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets an optional counter-part to the TaskIDToTriggerIDs so that the Computer can easily sort things
        /// </summary>
        /// <value>The task I ds.</value>
        public List<string> TaskIDs { get; set; }

        /// <summary>
        /// Gets or sets an optional value that indicates how many days to be queried at a time.
        /// </summary>
        /// <remarks>
        /// Use this property by setting it to a non-zero, non-negative value if you expect to have a really large number of results, 
        /// and wish for them to be sent back to the caller in chunks.
        /// </remarks>
        /// <value>The no days per query.</value>
        public double NoDaysPerQuery { get; set; }

        /// <summary>
        /// Gets or sets an identifier that indicates which ScheduleTrigger licenses are available
        /// to a trigger on a Computer -- this should be a DistinctAMTSLicenseID for a ScheduleTrigger license key. 
        /// An empty ScheduleTriggerLicenseID means that the computer does not have a license for ScheduleTriggers.
        /// </summary>
        /// <value>The schedule trigger license ID.</value>
        public string ScheduleTriggerLicenseID { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduledRunDatesInfo" /> class.
        /// </summary>
        /// <param name="computerID">An identifier that indicates which Computer's scheduled run dates are being queried.</param>
        /// <param name="scheduleTriggerLicenseID">An identifier that indicates which ScheduleTrigger licenses are available
        /// to a trigger on a Computer -- this should be a DistinctAMTSLicenseID for a ScheduleTrigger license key. 
        /// An empty <seealso cref="ScheduleTriggerLicenseID"/> means that the computer does not have a license for ScheduleTriggers.
        /// </param>
        public ScheduledRunDatesInfo(string computerID, string scheduleTriggerLicenseID)
        {
            ComputerID = computerID;
            ScheduleTriggerLicenseID = scheduleTriggerLicenseID;
            BeginDate = DateTime.UtcNow;

            //Pushes exclusive end date to the start of the next day
            EndDate = DateTime.UtcNow.Date.AddDays(1);

            TaskIDs = new List<string>();
            NoDaysPerQuery = 1;
        }

        #endregion

        #region Static Functions

        /// <summary>
        /// From the provided instance, creates a clone, and returns it to the caller.
        /// </summary>
        /// <param name="scheduledRunDatesInfo">The original <see cref="ScheduledRunDatesInfo" /> instance.</param>
        /// <returns>Copy of the origianl <see cref="ScheduledRunDatesInfo" /> instance.</returns>
        public static ScheduledRunDatesInfo Duplicate(ScheduledRunDatesInfo scheduledRunDatesInfo)
        {
            return new ScheduledRunDatesInfo(scheduledRunDatesInfo.ComputerID, scheduledRunDatesInfo.ScheduleTriggerLicenseID)
                {
                    BeginDate = scheduledRunDatesInfo.BeginDate,
                    EndDate = scheduledRunDatesInfo.EndDate,
                    TaskIDs = scheduledRunDatesInfo.TaskIDs,
                    NoDaysPerQuery = scheduledRunDatesInfo.NoDaysPerQuery
                };
        }

        #endregion
    }
}
