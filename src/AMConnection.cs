namespace BelveNex.AMTA.Managers
{
    #region Imports
    using System;
    using Constructs.v10.Licensing;
    using BelveNex.Utilities.v10;
    using Messages.WCF.AMTS;
    using AMTS_Proxy = Communications.Client.AMTS.AMTSProxy;
    #endregion

    /// <summary>
    /// Provides functionality for managing BelveNex Machine connections.
    /// </summary>
    public class AMConnection
    {
        #region Backing Fields
        /// <summary>
        /// Represents the BelveNex Machine Connection Password.
        /// </summary>
        string m_password = null;
        /// <summary>
        /// Indicates the Desired Valid License from the User Interface.
        /// </summary>
        string m_newLicenseKey = null;
        /// <summary>
        /// Represents the License Key information for this connection.
        /// </summary>
        LicenseKeyInfo m_licenseKeyInfo = null;
        /// <summary>
        /// Indicates whether to show the warning indicators for this connection in the Status Bar Region.
        /// </summary>
        bool m_showWarningPanel = false;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the BelveNex Machine Connection ID.
        /// </summary>
        public string ID { get; private set; }
        /// <summary>
        /// Gets or sets the BelveNex Machine Hostname value.
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// Gets or sets the BelveNex Machine IP Address value.
        /// </summary>
        public string HostIP { get; set; }
        /// <summary>
        /// Gets or sets the BelveNex Machine Connection's TCP/IP Port.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Gets or sets the Indicator whether the Connection is In Process Machine.
        /// </summary>
        public bool IsLocal { get; set; }
        /// <summary>
        /// Gets or sets the Session Token for the Connection.
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// Gets or sets the Password for the Connection.
        /// </summary>
        public string Password
        {
            get { return m_password; }
            set { m_password = value; SetHashedPassword(); }
        }
        /// <summary>
        /// Gets the Hashed Password for the Connection.
        /// </summary>
        public string HashedPassword { get; private set; }
        /// <summary>
        /// Gets or sets the The Number of Attempted Connections after Connectivity has been Lost.
        /// </summary>
        public int RetryCount { get; set; }
        /// <summary>
        /// Gets or sets the The TCP Messaging Index of the Connection.
        /// </summary>
        public int MessagingIndex { get; set; }
        /// <summary>
        /// Gets or sets the Last Time General Event Messages were Sent
        /// </summary>
        public DateTime GeneralMessagesLastSent { get; set; }
        /// <summary>
        /// Gets or sets the Last Time Statistic Messages were Sent
        /// </summary>
        public DateTime StatisticMessagesLastSent { get; set; }
        /// <summary>
        /// Gets or sets the Last Time Information Messages were Sent
        /// </summary>
        public DateTime InfoMessagesLastSent { get; set; }
        /// <summary>
        /// Gets the AMTS Proxy.
        /// </summary>
        public AMTS_Proxy Proxy { get; private set; }
        /// <summary>
        /// Gets or sets the Time the Connection Completed.
        /// </summary>
        public DateTime ConnectionTime { get; set; }
        /// <summary>
        /// Gets or sets the Indicator whether the Connection is Remembered in the Saved Connections File.
        /// </summary>
        public bool IsRemembered { get; set; }
        /// <summary>
        /// Gets or sets the Indicator whether the Connection should be Set as the Auto Connect Connection when Saving.
        /// </summary>
        public bool SetAsDefault { get; set; }
        /// <summary>
        /// Gets or sets the Authentication Result.
        /// </summary>
        public AuthenticationResultCodes_t AuthenticationResult { get; set; }
        /// <summary>
        /// Gets the License Type.
        /// </summary>
        public BelveNexLicenseType LicenseType
        {
            get
            {
                if (LicenseKeyInfo.AM_Premium > 0)
                    return BelveNexLicenseType.Premium;
                else if (LicenseKeyInfo.AM_Professional > 0)
                    return BelveNexLicenseType.Professional;
                else if (LicenseKeyInfo.AM_RunTime > 0)
                    return BelveNexLicenseType.RunTime;
                else
                    return BelveNexLicenseType.NotLicensed;
            }
        }
        /// <summary>
        /// Gets whether or not there is a valid License Key for the Connection.
        /// </summary>
        public bool IsValidLicense
        {
            get
            {
                if ((LicenseType == BelveNexLicenseType.NotLicensed) ||
                    ((LicenseKeyInfo.StatusFlag != LicenseKeyStatusFlag.Valid) &&
                     (LicenseKeyInfo.StatusFlag != LicenseKeyStatusFlag.ValidFloating) &&
                     (LicenseKeyInfo.StatusFlag != LicenseKeyStatusFlag.ValidTemporaryLicense)))
                    return false;
                else
                    return true;
            }
        }
        /// <summary>
        /// Gets or sets the Desired Valid License from the User Interface.
        /// </summary>
        public string NewLicenseKey
        {
            get { return m_newLicenseKey; }
            set { m_newLicenseKey = value; }
        }
        /// <summary>
        /// Gets or sets the License Key Info.
        /// </summary>
        public LicenseKeyInfo LicenseKeyInfo
        {
            get { return m_licenseKeyInfo; }
            set { m_licenseKeyInfo = value; }
        }
        /// <summary>
        /// Gets or sets the Indicator whether to show the warning indicators for this connection in the Status Bar Region.
        /// </summary>
        public bool ShowWarningPanel
        {
            get { return m_showWarningPanel; }
            set { m_showWarningPanel = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a New BelveNex Machine Connection.
        /// </summary>
        public AMConnection()
        {
            LicenseKeyInfo = new LicenseKeyInfo();
            this.Port = -1;
            this.ID = $"{{{Guid.NewGuid()}}}";
            this.RetryCount = 0;
            this.MessagingIndex = 0;
            this.GeneralMessagesLastSent = DateTime.MinValue;
            this.StatisticMessagesLastSent = DateTime.MinValue;
            this.InfoMessagesLastSent = DateTime.MinValue;
            this.IsRemembered = false;
            this.IsLocal = false;
            this.Token = string.Empty;
            this.ShowWarningPanel = true;
            Proxy = new AMTS_Proxy { ProxyConnectionID = ID };
        }
        #endregion

        #region Private Methods (Password Hashing)
        /// <summary>
        /// Hashes the Password.
        /// </summary>
        void SetHashedPassword()
        {
            if (string.IsNullOrEmpty(m_password))
                this.HashedPassword = null;
            else if (m_password.StartsWith("#!ENCRYPTED!#"))
            {
                this.HashedPassword = m_password;
                m_password = StringManager.DecryptTripleDESSalted(m_password.Replace("#!ENCRYPTED!#", string.Empty));
            }
            else
                this.HashedPassword = "#!ENCRYPTED!#" + StringManager.EncryptTripleDESSalted(m_password);
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Overrides the default ToString() Method.
        /// </summary>
        public override string ToString() { return HostName; }
        #endregion
    }
}
