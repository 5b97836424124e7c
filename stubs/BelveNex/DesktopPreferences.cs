// Stand-in for the desktop preference constructs of the outside library BelveNex.Constructs.v10
// (not available here): the user's remembered hosts and report settings, kept as an XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BelveNex.Constructs.v10
{
    /// <summary>
    /// A remembered task service host.
    /// </summary>
    [Serializable]
    public class MachineConnConstruct
    {
        public string Name { get; set; }
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string PasswordHash { get; set; }
    }

    /// <summary>
    /// The desktop user's preferences.
    /// </summary>
    [Serializable]
    public class AMTADesktopUserPrefsConstruct
    {
        private static readonly XmlSerializer m_Serializer = new XmlSerializer(typeof(AMTADesktopUserPrefsConstruct));

        public List<MachineConnConstruct> RememberedHosts { get; set; } = new List<MachineConnConstruct>();
        public bool DefaultElevated { get; set; }
        public long ReportMaxRecordsPerQuery { get; set; } = 1000;
        public int ReportQueriesPerDay { get; set; } = 4;
        public bool ShowErrorWindow { get; set; } = true;
        public string FailureSound { get; set; } = string.Empty;

        /// <summary>
        /// Reads the saved preferences; a missing file leaves the defaults.
        /// </summary>
        public void Load(string path, string name)
        {
            string file = Path.Combine(path, name);
            if (!File.Exists(file))
                return;

            AMTADesktopUserPrefsConstruct loaded;
            using (FileStream stream = File.OpenRead(file))
            {
                loaded = (AMTADesktopUserPrefsConstruct)m_Serializer.Deserialize(stream);
            }
            RememberedHosts = loaded.RememberedHosts;
            DefaultElevated = loaded.DefaultElevated;
            ReportMaxRecordsPerQuery = loaded.ReportMaxRecordsPerQuery;
            ReportQueriesPerDay = loaded.ReportQueriesPerDay;
            ShowErrorWindow = loaded.ShowErrorWindow;
            FailureSound = loaded.FailureSound;
        }

        /// <summary>
        /// Writes the preferences, creating the folder.
        /// </summary>
        public void Save(string pathAndName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(pathAndName));
            using (FileStream stream = File.Create(pathAndName))
            {
                m_Serializer.Serialize(stream, this);
            }
        }
    }
}
