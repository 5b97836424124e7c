using Xunit;

namespace BelveNex.AMTA.Managers.Tests
{
    public class SessionTests
    {
        [Fact]
        public void ElevatedRightsFollowTheProcessUser()
        {
            OperationManager manager = TestHost.NewManager();

            Assert.Equal(System.Environment.UserName == "root", manager.DoesProcessHaveElevatedRights());
            manager.CleanupForClosing();
        }

        [Fact]
        public void AuthenticationWindowIsAllowedWhileUnderTheUnlicensedLimit()
        {
            OperationManager manager = TestHost.NewManager();

            Assert.True(manager.CanShowAuthenticationWindow("127.0.0.1", 10011));
            manager.CleanupForClosing();
        }
    }
}
