// Stand-in for the outside trigger runtime BelveNex.Triggers.Stock.Runtime (not available here).
// It reads schedule triggers from one plain AML element of its own design,
//   <SCHEDULETRIGGER ID="..." TASKID="..." START="2026-01-31T13:05:00Z" INTERVAL="01:00:00" />
// (START in UTC; INTERVAL empty or zero for a single launch) and computes their launch times.
// Without an active schedule-trigger licence ID a chain yields no launch times.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using BelveNex.Constructs.v10;

namespace BelveNex.Triggers.Stock.Runtime
{
    public enum TriggerType
    {
        ScheduleTrigger = 0
    }

    /// <summary>
    /// A schedule trigger: a UTC start and an optional repeat interval.
    /// </summary>
    [Serializable]
    public class ScheduleTriggerConstruct : TriggerConstruct
    {
        public DateTime StartTime { get; set; }
        public TimeSpan RepeatInterval { get; set; }

        /// <summary>
        /// Reads a trigger from its AML element.
        /// </summary>
        public static ScheduleTriggerConstruct FromAml(string aml)
        {
            XElement element = XElement.Parse(aml);
            string interval = (string)element.Attribute("INTERVAL");
            return new ScheduleTriggerConstruct
            {
                ID = (string)element.Attribute("ID"),
                AssociatedTaskID = (string)element.Attribute("TASKID"),
                StartTime = DateTime.Parse((string)element.Attribute("START"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                RepeatInterval = string.IsNullOrEmpty(interval) ? TimeSpan.Zero : TimeSpan.Parse(interval, CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Writes the trigger as its AML element.
        /// </summary>
        public string ToAml()
        {
            return new XElement("SCHEDULETRIGGER",
                new XAttribute("ID", ID),
                new XAttribute("TASKID", AssociatedTaskID),
                new XAttribute("START", StartTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                new XAttribute("INTERVAL", RepeatInterval.ToString("c", CultureInfo.InvariantCulture))).ToString();
        }
    }

    /// <summary>
    /// The trigger runtime: it hands out trigger chains under the active trigger licences.
    /// </summary>
    public class StockRuntimeLibrary : IDisposable
    {
        private string m_ActiveTriggerLicenseIds = string.Empty;

        public void Initialize()
        {
        }

        public void SetActiveTriggerLicenseIds(string licenseIds)
        {
            m_ActiveTriggerLicenseIds = licenseIds ?? string.Empty;
        }

        public object InstantiateChain(string chainName)
        {
            if (chainName != "AMSCHEDULETRIGGER")
                throw new ArgumentException("Unknown trigger chain: " + chainName, "chainName");
            return new ScheduleInstanceChain(!string.IsNullOrEmpty(m_ActiveTriggerLicenseIds));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The schedule triggers added to it, and their launch times.
    /// </summary>
    public class ScheduleInstanceChain : IDisposable
    {
        private readonly bool m_Licensed;
        private readonly List<ScheduleTriggerConstruct> m_Triggers = new List<ScheduleTriggerConstruct>();

        internal ScheduleInstanceChain(bool licensed)
        {
            m_Licensed = licensed;
        }

        public bool IsEnabled { get; set; }

        public void Initialize()
        {
            m_Triggers.Clear();
        }

        public void AddAml(string aml)
        {
            m_Triggers.Add(ScheduleTriggerConstruct.FromAml(aml));
        }

        public ArrayList GetAllConstructs()
        {
            return new ArrayList(m_Triggers);
        }

        /// <summary>
        /// Alternates each trigger's ID and an ArrayList of its launch times in [begin, end) that are
        /// not before now; nothing when the chain is disabled or unlicensed.
        /// </summary>
        public ArrayList GetAllFutureLaunchDates(DateTime begin, DateTime end, DateTime now, bool includeDisabled)
        {
            ArrayList result = new ArrayList();
            if (!m_Licensed || !IsEnabled)
                return result;

            DateTime from = begin > now ? begin : now;
            foreach (ScheduleTriggerConstruct trigger in m_Triggers)
            {
                ArrayList dates = new ArrayList();
                DateTime launch = trigger.StartTime;
                if (trigger.RepeatInterval > TimeSpan.Zero && launch < from)
                {
                    launch = launch.AddTicks((from - launch).Ticks / trigger.RepeatInterval.Ticks * trigger.RepeatInterval.Ticks);
                    if (launch < from)
                        launch += trigger.RepeatInterval;
                }
                while (launch >= from && launch < end)
                {
                    dates.Add(launch);
                    if (trigger.RepeatInterval <= TimeSpan.Zero)
                        break;
                    launch += trigger.RepeatInterval;
                }
                result.Add(trigger.ID);
                result.Add(dates);
            }
            return result;
        }

        public void Dispose()
        {
        }
    }
}
