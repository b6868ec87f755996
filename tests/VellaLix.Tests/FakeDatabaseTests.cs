/*
 * Checks that FakeDatabase, the database given to AccessMgr in AccessMgrTests, reads back the
 * server address and app settings it was given, and answers an unknown user with a blank display
 * name rather than null.
 */
using VellaLix.Module.DataCenter;
using VellaLix.Service.Types;
using Xunit;

namespace VellaLix.Tests
{
    public class FakeDatabaseTests
    {
        [Fact]
        public void ReadsBackServerAddressAndAppSettings()
        {
            IDatabaseMgr db = new FakeDatabase();
            db.updateServerAddress("http://127.0.0.1:1", false);
            db.updateAppSettingsInfo(new DBAppSettingsInfo { userId = "7", displayName = "Ann" });
            Assert.Equal("http://127.0.0.1:1", db.getServerAddress());
            Assert.Equal("Ann", db.getAppSettingsInfo("7").displayName);
            Assert.Equal("", db.getAppSettingsInfo("8").displayName);
        }
    }
}
