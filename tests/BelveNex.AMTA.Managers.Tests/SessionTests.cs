/*
 * Tests how the manager opens, authenticates, limits, breaks and closes connections to test task
 * services, and how a remembered host lets a later manager connect. Tests that need no ready
 * session build a manager with TestHost.NewManager, attach an EventLog and start their own
 * services, then call CleanupForClosing and stop each service they started. Outcomes are read from
 * log lines that join an event name and its arguments with '|'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveNex.Utilities.v10;
using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class SessionTests
    {
        [Fact]
        public void OpenConnectionAuthenticates()
        {
            using (TestSession s = new TestSession())
            {
                Assert.True(s.Log.Has("ConnectionAuthenticated|" + s.ID));
                // AuthenticatedHosts maps the connection's token to its ID.
                Assert.Equal(s.ID, s.Manager.AuthenticatedHosts[s.Connection.Token]);
            }
        }

        [Fact]
        public void ServiceRefusesAWrongPasswordAndReportsItsOwnUnset()
        {
            OperationManager manager = TestHost.NewManager();
            EventLog log = new EventLog(manager);
            var guarded = TestHost.StartService();
            // The second service runs on another address and is started with null, which the
            // manager reports as RemoteConnectionNotSet whatever password is sent.
            var open = TestHost.StartService("127.0.0.2", null);

            TestHost.Connect(manager, guarded, "wrong");
            TestHost.Connect(manager, open, "anything");

            // Output messages are filtered out, so only the two connection outcomes are compared,
            // in order; neither connection is kept.
            Assert.Equal(new[] { "ConnectionNotAuthenticated|127.0.0.1|" + guarded.Port, "RemoteConnectionNotSet|127.0.0.2" }, Array.FindAll(log.Lines, l => !l.StartsWith("ShowOutputMessage")));
            Assert.Empty(manager.Connections);
            manager.CleanupForClosing();
            guarded.Stop();
            open.Stop();
        }

        [Fact]
        public void UnreachableOrUnresolvableHostFails()
        {
            OperationManager manager = TestHost.NewManager();
            EventLog log = new EventLog(manager);

            // Port 9 on the local address is expected to have no listener, and a name under
            // .invalid never resolves, so the failures use the no-endpoint and DNS failure texts.
            manager.OpenConnection(new AMConnection { HostName = "127.0.0.1", Port = 9, Password = "secret" });
            manager.OpenConnection(new AMConnection { HostName = "amta-test.invalid", Port = 10011, Password = "secret" });

            Assert.True(log.Has("ConnectionFailed|127.0.0.1|" + string.Format(TestSession.Text("ErrorMessageConnectionNoEndPointStringFormat"), "127.0.0.1")));
            Assert.True(log.Has("ConnectionFailed|amta-test.invalid|" + string.Format(TestSession.Text("ErrorDNSFailureStringFormat"), "amta-test.invalid")));
            Assert.Empty(manager.Connections);
            manager.CleanupForClosing();
        }

        [Fact]
        public void SecondSessionToAnIPAndAThirdCountedHostFail()
        {
            using (TestSession s = new TestSession())
            {
                var samePort = TestHost.StartService();
                var second = TestHost.StartService("127.0.0.2");
                var third = TestHost.StartService("127.0.0.3");

                TestHost.Connect(s.Manager, samePort);
                TestHost.Connect(s.Manager, second);
                TestHost.Connect(s.Manager, third);

                Assert.True(s.Log.Has("ConnectionFailed|127.0.0.1|" + TestSession.Text("ErrorConnectionExists")));
                Assert.True(s.Log.Has("ConnectionFailed|127.0.0.3|" + TestSession.Text("ErrorMessageConnectionLimitReached")));
                Assert.Equal(2, s.Manager.Connections.Count);
                samePort.Stop();
                second.Stop();
                third.Stop();
            }
        }

        [Fact]
        public void ElevatedRightsFollowTheProcessUser()
        {
            OperationManager manager = TestHost.NewManager();

            // Elevated rights are expected exactly when the process runs as root.
            Assert.Equal(System.Environment.UserName == "root", manager.DoesProcessHaveElevatedRights());
            manager.CleanupForClosing();
        }

        [Fact]
        public void AuthenticationWindowIsAllowedWhileUnderTheUnlicensedLimit()
        {
            OperationManager manager = TestHost.NewManager();

            // With no connection open, the window may be shown.
            Assert.True(manager.CanShowAuthenticationWindow("127.0.0.1", 10011));
            manager.CleanupForClosing();
        }

        [Fact]
        public void AuthenticationWindowIsRefusedAtTheUnlicensedLimit()
        {
            using (TestSession s = new TestSession())
            {
                var second = TestHost.StartService("127.0.0.2");
                TestHost.Connect(s.Manager, second);

                // With two connections open, the window is refused for a third host, and the
                // refusal is logged as a failed connection with the limit text.
                Assert.False(s.Manager.CanShowAuthenticationWindow("127.0.0.3", 10011));
                Assert.True(s.Log.Has("ConnectionFailed|127.0.0.3|" + TestSession.Text("ErrorMessageConnectionLimitReached")));
                second.Stop();
            }
        }

        [Fact]
        public void ClosingAConnectionReportsItBroken()
        {
            using (TestSession s = new TestSession())
            {
                // An explicit close is logged as ConnectionBroken and removes both the connection
                // and its token entry.
                s.Manager.CloseConnections(new List<string> { s.ID });

                Assert.True(s.Log.Has("ConnectionBroken|" + s.ID + "|127.0.0.1"));
                Assert.Empty(s.Manager.Connections);
                Assert.Empty(s.Manager.AuthenticatedHosts);
            }
        }

        [Fact]
        public void ServiceGoingAwayBreaksTheConnectionAndRefreshesTheTree()
        {
            using (TestSession s = new TestSession(licensed: true))
            {
                // A tree is fetched first, so the refresh after the break has content to clear.
                s.Manager.RequestFolderStructureAsync(s.ID);
                Assert.True(s.Log.WaitFor("TreeRefreshed|" + s.ID));
                s.Log.Clear();

                // Stopping the service out from under the manager breaks the connection; the tree
                // is then refreshed with an empty connection ID and False, and left empty.
                s.Service.Stop();

                Assert.True(s.Log.Has("ConnectionBroken|" + s.ID));
                Assert.True(s.Log.Has("TreeRefreshed||False"));
                Assert.Empty(s.Manager.TreeContent);
            }
        }

        [Fact]
        public void CleanupForClosingClosesEveryConnectionQuietly()
        {
            using (TestSession s = new TestSession())
            {
                // Unlike CloseConnections, cleanup removes the connections without logging
                // ConnectionBroken.
                s.Manager.CleanupForClosing();

                Assert.Empty(s.Manager.Connections);
                Assert.False(s.Log.Has("ConnectionBroken"));
            }
        }

        [Fact]
        public void RememberedHostIsSavedAndLetsTheNextManagerConnectWithoutAPassword()
        {
            var service = TestHost.StartService();
            OperationManager first = TestHost.NewManager();
            // IsRemembered and SetAsDefault make the host end up in the saved desktop preferences,
            // which the next manager reads back.
            first.OpenConnection(new AMConnection { HostName = service.Host, Port = service.Port, Password = "secret", IsRemembered = true, SetAsDefault = true });
            first.CleanupForClosing();

            // A plain new manager loads the saved preferences: one remembered host named
            // "default", whose password is stored encrypted and never appears as plain text in the
            // file.
            OperationManager next = new OperationManager();
            EventLog log = new EventLog(next);
            var remembered = Assert.Single(next.DesktopUserPreferences.RememberedHosts);
            Assert.Equal("default", remembered.Name);
            Assert.StartsWith("#!ENCRYPTED!#", remembered.PasswordHash);
            Assert.DoesNotContain("secret", File.ReadAllText(InfoManager.GetDefaultAMTADesktopUserPrefsPathAndName()));
            // No password is given, so authentication has to rely on the remembered entry.
            AMConnection connection = new AMConnection { HostName = service.Host, Port = service.Port };
            next.OpenConnection(connection);
            next.CurrentConnectionID = connection.ID;
            Assert.True(log.Has("ConnectionAuthenticated|" + connection.ID));

            next.SaveDesktopUserPreferences();
            // Changing the current connection's port updates the remembered host, the same object
            // read above, and reports the new port as a non-error output message.
            next.UpdateCurrentConnectionPort(service.Port + 1);

            Assert.True(log.Has("DesktopPreferencesSaved"));
            Assert.True(log.Has("ShowOutputMessage|127.0.0.1|" + string.Format(TestSession.Text("MessagePortChangedStringFormat"), service.Port + 1) + "|False"));
            Assert.Equal(service.Port + 1, remembered.Port);
            next.CleanupForClosing();
            service.Stop();
        }

        [Fact]
        public void ProxyExceptionsAreReported()
        {
            using (TestSession s = new TestSession())
            {
                // A timeout handed in is reported as an error output with the timeout text, and
                // SetSystemTriggeringStateFinished is raised as well.
                s.Manager.HandleProxyException(s.ID, new TimeoutException());
                Assert.True(s.Log.Has("ShowOutputMessage|127.0.0.1|" + TestSession.Text("ProxyExceptionTimeout") + "|True"));
                Assert.True(s.Log.Has("SetSystemTriggeringStateFinished"));
                s.Log.Clear();

                // The service faults a request whose token it does not know; the proxy hands that on.
                string token = s.Connection.Token;
                // The unknown token is in place only for this call and is put back at once, so the
                // session can still be closed normally.
                s.Connection.Token = "no session";
                s.Manager.RequestLicenses(s.ID);
                s.Connection.Token = token;

                // The fault reaches the output through the general exception text naming
                // HandleProxyException.
                Assert.True(s.Log.WaitFor("ShowOutputMessage|127.0.0.1|" + string.Format(TestSession.Text("ExceptionStringFormat"), "HandleProxyException")));
                Assert.True(s.Log.Has("SetSystemTriggeringStateFinished"));
            }
        }
    }
}
