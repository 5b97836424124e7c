/*
 * Checks the licence side of the manager against a test service that refuses every licensing call.
 * The licence type and key info are read from the session's connection, while refresh, request and
 * modification calls each end in one LicensingCallFailed log line that carries the service's
 * refusal text.
 */
using BelveNex.Messages.WCF.AMTS;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Refusal text the service sends back; each expected LicensingCallFailed line ends with
        /// it, after the connection ID and host.
        /// </summary>
        private const string Refusal = "This task service has no licence server: it grants, reads and applies no licence key.";

        [Fact]
        public void LicenceTypeAndKeyInfoAreTheConnectionsOwn()
        {
            using (TestSession s = new TestSession())
            {
                Assert.Equal(BelveNexLicenseType.NotLicensed, s.Manager.GetLicenseType());
                Assert.Same(s.Connection.LicenseKeyInfo, s.Manager.GetCurrentConnectionLicenseKeyInfo());
                Assert.Same(s.Connection.LicenseKeyInfo, s.Manager.GetConnectionLicenseKeyInfo(s.ID));
                // An ID that matches no connection still yields key info, whose LicenseKey is
                // empty rather than the call failing.
                Assert.Equal(string.Empty, s.Manager.GetConnectionLicenseKeyInfo("{unknown}").LicenseKey);

                // Licensing the connection through the test host turns the reported type to
                // Premium, so the type follows the connection's state at each call.
                TestHost.License(s.Connection);

                Assert.Equal(BelveNexLicenseType.Premium, s.Manager.GetLicenseType());
            }
        }

        [Fact]
        public void LicenceRequestsAreRefusedAsyncAndSync()
        {
            using (TestSession s = new TestSession())
            {
                // RefreshLicenses has logged its refusal by the time it returns, so Has can check
                // at once; the refusal for RequestLicenses below arrives later, hence WaitFor.
                s.Manager.RefreshLicenses(s.ID);
                Assert.True(s.Log.Has("LicensingCallFailed|" + s.ID + "|127.0.0.1|" + Refusal));
                s.Log.Clear();

                s.Manager.RequestLicenses();

                Assert.True(s.Log.WaitFor("LicensingCallFailed|" + s.ID + "|127.0.0.1|" + Refusal));
                // A refused request leaves the connection unlicensed.
                Assert.Equal(BelveNexLicenseType.NotLicensed, s.Connection.LicenseType);
            }
        }

        [Fact]
        public void LicenceKeyIsRefusedBeforeTheEula()
        {
            using (TestSession s = new TestSession())
            {
                // Drops the lines logged while the session opened, so the exact match below sees
                // only what the modification request produced.
                s.Log.Clear();
                s.Manager.RequestLicenseModification("AAAA-BBBB-CCCC");

                // Exactly one line is logged: the key is refused and no other event follows it.
                Assert.Equal(new[] { "LicensingCallFailed|" + s.ID + "|127.0.0.1|" + Refusal }, s.Log.Lines);
            }
        }
    }
}
