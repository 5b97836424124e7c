/*
 * Holds the settings for one event log query on a computer: a date range, a log type, a record
 * cap, a sort order, and lists of status code, task ID, task instance ID and task name filters.
 * The constructor fills every setting except the computer and the log type with defaults.
 * Duplicate builds a second instance from an existing one by copying each property over those
 * defaults. The class only stores values and does no checks on the range, the cap or the filters.
 */
using System;
using System.Collections.Generic;
using BelveNex.Constructs.v10;

namespace BelveNex.AMTA.Managers
{
    public class EventLogInfo
    {
        private string computerID;
        private DateTime beginDate;
        private DateTime endDate;
        private TaskServiceEventLogType_t logType;
        private int maxRecords;
        private bool sortAscending;
        private TaskServiceEventSortingField_t sortingField;
        private List<TaskServiceEventStatusCodeFilter_t> statusCodeFilter;
        private List<string> taskIDsFilter;
        private List<string> taskInstanceIDsFilter;
        private List<string> taskNamesFilter;
        private double noDaysPerQuery;
        public string ComputerID
        {
            get { return computerID; }
            set { computerID = value; }
        }
        public DateTime BeginDate
        {
            get { return beginDate; }
            set { beginDate = value; }
        }
        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }
        public TaskServiceEventLogType_t LogType
        {
            get { return logType; }
            set { logType = value; }
        }
        public int MaxRecords
        {
            get { return maxRecords; }
            set { maxRecords = value; }
        }
        public bool SortAscending
        {
            get { return sortAscending; }
            set { sortAscending = value; }
        }
        public TaskServiceEventSortingField_t SortingField
        {
            get { return sortingField; }
            set { sortingField = value; }
        }
        public List<TaskServiceEventStatusCodeFilter_t> StatusCodeFilter
        {
            get { return statusCodeFilter; }
            set { statusCodeFilter = value; }
        }
        public List<string> TaskIDsFilter
        {
            get { return taskIDsFilter; }
            set { taskIDsFilter = value; }
        }
        public List<string> TaskInstanceIDsFilter
        {
            get { return taskInstanceIDsFilter; }
            set { taskInstanceIDsFilter = value; }
        }
        public List<string> TaskNamesFilter
        {
            get { return taskNamesFilter; }
            set { taskNamesFilter = value; }
        }
        public double NoDaysPerQuery
        {
            get { return noDaysPerQuery; }
            set { noDaysPerQuery = value; }
        }
        /// <summary>
        /// The defaults give a one-day window that starts at midnight UTC today. For example, if
        /// this is called at 15:00 UTC, BeginDate is 00:00 that day and EndDate is 00:00 the next
        /// day. Results are capped at 1000 and sorted newest first by event log time, no filters
        /// are set, and NoDaysPerQuery is 1.
        /// </summary>
        public EventLogInfo(string computerID, TaskServiceEventLogType_t eventLogType)
        {
            ComputerID = computerID;
            BeginDate = DateTime.UtcNow.Date;
            EndDate = DateTime.UtcNow.Date.AddDays(1);
            LogType = eventLogType;
            MaxRecords = 1000;
            SortAscending = false;
            SortingField = TaskServiceEventSortingField_t.LM_EventLogTime;
            // Each filter list starts empty rather than null, so callers can add to it directly.
            StatusCodeFilter = new List<TaskServiceEventStatusCodeFilter_t>();
            TaskIDsFilter = new List<string>();
            TaskInstanceIDsFilter = new List<string>();
            TaskNamesFilter = new List<string>();
            NoDaysPerQuery = 1;
        }
        /// <summary>
        /// Value properties are copied, but the four filter lists are assigned by reference. The
        /// copy and the source therefore share the same list objects, and a change to one list
        /// shows in both. Passing null throws NullReferenceException on the first property read.
        /// </summary>
        public static EventLogInfo Duplicate(EventLogInfo eventLogInfo)
        {
            return new EventLogInfo(eventLogInfo.ComputerID, eventLogInfo.LogType)
            {
                ComputerID = eventLogInfo.ComputerID,
                BeginDate = eventLogInfo.BeginDate,
                EndDate = eventLogInfo.EndDate,
                LogType = eventLogInfo.LogType,
                MaxRecords = eventLogInfo.MaxRecords,
                SortAscending = eventLogInfo.SortAscending,
                SortingField = eventLogInfo.SortingField,
                StatusCodeFilter = eventLogInfo.StatusCodeFilter,
                TaskIDsFilter = eventLogInfo.TaskIDsFilter,
                TaskInstanceIDsFilter = eventLogInfo.TaskInstanceIDsFilter,
                TaskNamesFilter = eventLogInfo.TaskNamesFilter,
                NoDaysPerQuery = eventLogInfo.NoDaysPerQuery
            };
        }
    }
}
