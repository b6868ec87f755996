/*
 * Exercises RestAPI calls beyond plain sign-in against StubServer: registration with an SMS code,
 * password and email changes, meeting control, contacts, custom config, the server clock check,
 * device settings and provision, and reports. Each test builds its own RestRecorder and a
 * PC_CLIENT RestAPI, which gets a DatabaseMgr on a fresh folder unless one is passed in. Most
 * tests sign in through RestRecorder.SignIn. Results are checked by waiting for a named callback
 * or, for calls without a callback, by waiting on the stub's record of received requests with
 * WaitReceived.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using VellaLix.Module.DataCenter;
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;
using WinXYSDK;
using Xunit;

namespace VellaLix.Tests
{
    /// <summary>Account, meeting control, directory and settings, and report jobs against the stand-in.</summary>
    [Collection("stub server")]
    public class RestJobTests
    {
        /// <summary>
        /// Path prefix under which the stub records the v3 REST requests that these tests wait for.
        /// </summary>
        private const string P = "/api/rest/v3/en/";
        private readonly StubServer mServer;

        public RestJobTests(StubServer server)
        {
            mServer = server;
        }

        /// <summary>
        /// Builds a phone-like number from "139" and a unique token, replacing each 'x' in the
        /// token with '0'.
        /// </summary>
        private static string NewPhone() => "139" + StubServer.Unique("").Replace("x", "0");

        [Fact]
        public void RegisteredAccountLogsInWithItsPassword()
        {
            string phone = NewPhone();
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            rest.checkRegisterFormat(1, phone);
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestCheckRegisterFormatResult")[0]);
            rest.getVerficationCode(phone, true);
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestGetVerficationCodeResult")[0]);
            // Reads the code the stub recorded as the latest SMS to this phone.
            string code = (string)mServer.Sms().Last(m => (string)m["phone"] == phone)["code"];
            rest.vertifyVerficationCode(phone, code);
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestVerifyVerficationCodeResult")[0]);
            rest.registerAccount(phone, "Eve", "pw1", "", code);
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestRegisterResult")[0]);
            rest.checkRegisterFormat(1, phone);
            Assert.Equal(RestAPIResults.ServerError, rec.Wait("onRestCheckRegisterFormatResult")[0]);

            Assert.Equal("Eve", rec.SignIn(rest, phone, "pw1").userProfile.displayName);
        }

        [Fact]
        public void ChangedPasswordReplacesTheOldAndABoundEmailIsTakenOnce()
        {
            string phone = NewPhone(), mail = StubServer.Unique("m") + "@example.org";
            // The first account owns phone; the second account owns mail, so binding mail from the
            // first account must fail with EmailExist.
            mServer.CreateAccount(phone, "old", phone);
            mServer.CreateAccount(StubServer.Unique("other"), "pw", "", mail);
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            rec.SignIn(rest, phone, "old");

            rest.changePassword("old", "new", "", "");
            // The callback carries the new password followed by the result.
            Assert.Equal(new object[] { "new", RestAPIResults.NoError }, rec.Wait("onRestChangedPasswordResult"));
            rest.Login(phone, "old");
            Assert.Equal(RestAPIResults.E_400_3080_InvalidPassword, rec.Wait("onRestLoginResult")[1]);
            string key = rec.SignIn(rest, phone, "new").securityKey;
            // Waits until the server has received a userDevice request carrying the new session's
            // security key before going on.
            mServer.WaitReceived(P + "userDevice", 1, r => (string)r["query"]["securityKey"] == key);
            rest.bindEmail(mail);
            Assert.Equal(RestAPIResults.E_40X_600001_EmailExist, rec.Wait("onRestBindEmailResult")[0]);
            rest.bindEmail("own." + mail);
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestBindEmailResult")[0]);
            // With false the code is requested for a password reset, which the stub records as
            // action "resetpwd".
            rest.getVerficationCode(phone, false);
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestGetVerficationCodeResult")[0]);
            Assert.Equal("resetpwd", (string)mServer.Sms().Last(m => (string)m["phone"] == phone)["action"]);

            rest.SetDisplayName("Desk 7");
            // SetDisplayName reaches the server as a userDevice request whose body holds the new
            // name.
            mServer.WaitReceived(P + "userDevice", 1, r => ((string)r["body"]).Contains("Desk 7"));
            rest.getDeviceList();
            Assert.Equal("Desk 7", ((List<UserDevice>)rec.Wait("onRestUserDeviceListChanged")[0]).Single().displayName);
        }

        [Fact]
        public void AccountMistakesAreRefusedOrNeverSent()
        {
            string phone = NewPhone();
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            // An empty code and a negative format type both end in NoResponse; the check below
            // shows the -1 format check never reached the validate endpoint.
            rest.vertifyVerficationCode(phone, "");
            Assert.Equal(RestAPIResults.NoResponse, rec.Wait("onRestVerifyVerficationCodeResult")[0]);
            rest.checkRegisterFormat(-1, phone);
            Assert.Equal(RestAPIResults.NoResponse, rec.Wait("onRestCheckRegisterFormatResult")[0]);
            Assert.DoesNotContain(mServer.Received(P + "account/info/validate"), r => (string)r["query"]["validate"] == phone);

            rest.getVerficationCode(phone, true);
            rec.Wait("onRestGetVerficationCodeResult");
            string code = (string)mServer.Sms().Last(m => (string)m["phone"] == phone)["code"];
            // Picks a code that differs from the real one: 111111 if the real code is 000000,
            // otherwise 000000.
            rest.vertifyVerficationCode(phone, code == "000000" ? "111111" : "000000");
            Assert.Equal(RestAPIResults.E_403_2034_VertifyCodeError, rec.Wait("onRestVerifyVerficationCodeResult")[0]);
        }

        [Fact]
        public void MeetingControlReachesTheOwnRoom()
        {
            string user = StubServer.Unique("host");
            long id = (long)mServer.CreateAccount(user, "pw")["id"];
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            rec.SignIn(rest, user, "pw");
            rest.getCloudMeetingList();
            // A new account has exactly one cloud meeting room.
            CloudMeetingRoom room = ((List<CloudMeetingRoom>)rec.Wait("onRestCloudMeetingListChanged")[0]).Single();

            rest.handsUp(room.meetingNumber);
            rest.handsDown(room.meetingNumber);
            rest.endSpeaking(room.meetingNumber);
            // handsUp, handsDown and endSpeaking map in order to the v2 pages handup, handdown and
            // mute; each request carries the meeting number and a di of the account id followed by
            // "@DESK".
            foreach (string page in new[] { "handup", "handdown", "mute" })
            {
                JObject got = mServer.WaitReceived("/api/rest/v2/page/" + page, 1, r => (string)r["query"]["meetingId"] == room.meetingNumber).Single();
                Assert.Equal(id + "@DESK", (string)got["query"]["di"]);
            }

            room.displayName = "Weekly";
            room.password = "4321";
            rest.modifyCloudMeeting(room);
            // Waits for the update to reach the room's endpoint before reading the list back.
            mServer.WaitReceived("/api/rest/v3/en/cloudMeetingRooms/" + room.id, 1);
            rest.getCloudMeetingList();
            CloudMeetingRoom seen = ((List<CloudMeetingRoom>)rec.Wait("onRestCloudMeetingListChanged")[0]).Single();
            Assert.Equal(new[] { "Weekly", "4321" }, new[] { seen.displayName, seen.password });

            // The record authorization reply supplies the recording URL that the storage check is
            // then asked about.
            rest.checkRecordAuth(room.meetingNumber);
            var auth = (RecordAuthor)rec.Wait("onRestRecordAuthResult")[0];
            Assert.True(auth.authorize);
            rest.checkChargeStorage(auth.recordingUrl);
            object[] storage = rec.Wait("onRestChargeStorageResult");
            Assert.Equal(RestAPIResults.NoError, storage[1]);
            Assert.True(((ChargeStorage)storage[0]).available);
        }

        [Fact]
        public void ContactsCustomConfigAndVersionComeFromTheServer()
        {
            string user = StubServer.Unique("dir");
            mServer.CreateAccount(user, "pw");
            var rec = new RestRecorder();
            var db = new DatabaseMgr(rec, mServer.NewDataFolder());
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT, db);
            rec.SignIn(rest, user, "pw");
            string me = rest.getProvision().id;

            // Storing version 1 before the fetch makes the request carry vs 1, which the body
            // check below confirms.
            db.updateContactsVersion(new EnterpriseContactVersion { vs = 1, userID = me, enterpriseId = "1" });
            rest.getEnterpriseContacts();
            contactProfile full = ((EntContResponse)rec.Wait("onRestEnterpriseContactsResult")[0]).enterprises.Single();
            // With the stored version 1 the reply has syncType 5; after storing the version the
            // server returned, the next reply has syncType 4.
            Assert.Equal(5, full.syncType);
            Assert.Contains(full.add.users, u => u.name == user);
            // The contacts3 request body is a JSON array; its first element carries the version
            // stored before the call.
            Assert.Equal(1, (int)JArray.Parse((string)mServer.Received(P + "buffet/contacts3").Last()["body"])[0]["vs"]);
            db.updateContactsVersion(new EnterpriseContactVersion { vs = full.vs, userID = me, enterpriseId = full.id });
            rest.getEnterpriseContacts();
            Assert.Equal(4, ((EntContResponse)rec.Wait("onRestEnterpriseContactsResult")[0]).enterprises.Single().syncType);

            rest.setCustomerKey("acme");
            rest.getCustomConfig();
            // After setCustomerKey("acme"), the official site is the base URL followed by "/acme".
            Assert.Equal(mServer.BaseUrl + "/acme", ((CustomConfigs)rec.Wait("onRestCustomConfigResponse")[0]).officialSite);
            rest.getLatestVersion("windows");
            object[] version = rec.Wait("onRestUpgradeEvent");
            Assert.Equal(RestAPIResults.NoError, version[1]);
            Assert.StartsWith(mServer.BaseUrl + "/download/windows/", ((VersionResponse)version[0]).appUrl);
        }

        [Fact]
        public void ServerClockSeventyTwoHoursOffIsReported()
        {
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            // Counts earlier crtt2 requests on the shared server so the wait below matches only
            // this call's request.
            int before = mServer.Received("/api/rest/crtt2").Count;
            rest.checkWssTime();
            mServer.WaitReceived("/api/rest/crtt2", before + 1);
            // Gives a time-error callback half a second to arrive before asserting that none came
            // for an in-sync clock.
            Thread.Sleep(500);
            Assert.False(rec.Seen("onRestLocalTimeError"));
            try
            {
                // -72 * 3600 * 1000 - 60000 = -259,260,000 ms, one minute past 72 hours behind.
                mServer.SetClockOffset(-72L * 3600 * 1000 - 60000);
                rest.checkWssTime();
                Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestLocalTimeError")[0]);
            }
            finally
            {
                // Resets the offset even on failure, because the server is shared with other
                // tests.
                mServer.SetClockOffset(0);
            }
        }

        [Fact]
        public void SettingsAreStoredAndPushedToTheEngine()
        {
            string user = StubServer.Unique("set");
            long id = (long)mServer.CreateAccount(user, "pw")["id"];
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            LoginResponse login = rec.SignIn(rest, user, "pw");

            // The config is a JSON string; mediaConfig inside it is itself a string holding JSON.
            rest.SetDeviceConfig("{\"autoAnswer\":\"1\",\"enableFecc\":false,\"mediaConfig\":\"{}\"}");
            // Waits for the PUT to the device's configs endpoint before reading the configuration
            // back.
            mServer.WaitReceived(P + "device/" + login.userDevice.id + "/configs", 1, r => (string)r["method"] == "PUT");
            rest.getDeviceConfig();
            var config = ((DeviceConfigs)rec.Wait("onRestDeviceConfigResponse")[0]).config;
            // autoAnswer comes back as the string "1" and enableFecc as false, the values sent
            // above.
            Assert.Equal("1", config.autoAnswer);
            Assert.False(config.enableFecc);

            rest.SetCallHistory2Server(new CallHistory { callUrl = "42@CONFNO", callType = 1 });
            // Call history is posted to user/{id}/callhistory with the callUrl in a JSON body.
            JObject history = mServer.WaitReceived(P + "user/" + id + "/callhistory", 1).Single();
            Assert.Equal("42@CONFNO", (string)JObject.Parse((string)history["body"])["callUrl"]);

            rest.setDisplayName("Ann");
            rest.setFeccOri();
            // 15 and 25 become maxFrameRateRx and maxFrameRateTx, "640_360" becomes
            // maxResolutionRx, and "h264" the first encoder group; the assertion below also
            // expects feccOri 22 after setFeccOri.
            rest.setProvisionMediaConfig(15, 25, "640_360", "1920_1080", new List<string> { "h264" });
            JObject provision = JObject.Parse(rest.getProvisionConfigJson());
            Assert.Equal(new object[] { "Ann", 22, 15, 25, "640_360", "h264", id + "@DESK" },
                new object[] { (string)provision["displayName"], (int)provision["feccOri"], (int)provision["maxFrameRateRx"], (int)provision["maxFrameRateTx"],
                    (string)provision["maxResolutionRx"], (string)provision["encoderGroups"][0], (string)provision["uri"] });
            Assert.Equal(login.userDevice.id, rest.getProvision().deviceId);
            // The live URL is the base URL, a fixed path and the session's security key as a query
            // value.
            Assert.Equal(mServer.BaseUrl + "/live/liveVideo/galvelio/?securityKey=" + login.securityKey, rest.getGalvelioRoomLiveUrl());
        }

        [Fact]
        public void ReportsReachTheLogServerAndConnectionTestsAreReported()
        {
            string user = StubServer.Unique("rep");
            mServer.CreateAccount(user, "pw");
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            LoginResponse login = rec.SignIn(rest, user, "pw");

            string marker = StubServer.Unique("event");
            // A unique marker in reportInfo lets the wait below pick out this report.
            rest.sendEventReport(new EventReportInfoManaged { reportInfo = "{\"event\":\"" + marker + "\"}" });
            rest.sendCDRReport(new CDREventInfoManaged { content = new CDRContentManaged() });
            mServer.WaitReceived(P + "eventReport", 1, r => ((string)r["body"]).Contains(marker));
            // Device id, DESKTOP, Windows and 0.0.0 joined by colons; some eventReport body must
            // contain this string.
            string device = login.userDevice.id + ":DESKTOP:Windows:0.0.0";
            mServer.WaitReceived(P + "eventReport", 1, r => ((string)r["body"]).Contains(device));

            // A connection test run posts two networktopology reports with the session key; both
            // results are OK, and their addresses, sorted, are the media and signal test paths
            // under the base URL.
            rest.connectTestRun();
            JObject[] reports = mServer.WaitReceived(P + "networktopology", 2, r => (string)r["query"]["securityKey"] == login.securityKey);
            var results = reports.Select(r => JObject.Parse((string)r["body"])["test"][0]).ToList();
            Assert.Equal(new[] { "OK", "OK" }, results.Select(t => (string)t["result"]));
            Assert.Equal(new[] { "/nettest/media", "/nettest/signal" }, results.Select(t => ((string)t["addr"]).Substring(mServer.BaseUrl.Length)).OrderBy(a => a));
        }
    }
}
