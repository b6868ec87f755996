/*
 * Covers the sign-in side of RestAPI against StubServer: account login and logout, SDK users and
 * anonymous guests, room devices, callee lookups, and the mapping from an HTTP reply to
 * RestAPIResults. Tests wait for named callbacks on a RestRecorder and inspect the requests the
 * stub recorded. The final theory invokes the private GetRestResponseStatusCode by reflection with
 * an HttpResponse built in the test, so each mapping is checked without a server reply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;
using VellaLix.Utils.http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VellaLix.Tests
{
    /// <summary>Sign in and out, and look up whom to call, against the backend stand-in.</summary>
    [Collection("stub server")]
    public class RestSignInTests
    {
        private readonly StubServer mServer;

        public RestSignInTests(StubServer server)
        {
            mServer = server;
        }

        [Fact]
        public void LoginFetchesWhatItQueuedAndLogoutSignsOut()
        {
            string user = StubServer.Unique("ann");
            long id = (long)mServer.CreateAccount(user, "s3cret")["id"];
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);

            // Wait searches by name, so the profile can be taken before the login result whichever
            // arrives first.
            rest.Login(user, "s3cret");
            object[] profile = rec.Wait("onRestUserProfileChanged");
            object[] login = rec.Wait("onRestLoginResult");
            var config = (ServerConfigResponse)rec.Wait("onRestServerConfigChanged")[0];
            object[] devices = rec.Wait("onRestUserDeviceListChanged");
            object[] rooms = rec.Wait("onRestCloudMeetingListChanged");
            Assert.NotNull(rec.Wait("onRestDeviceConfigResponse")[0]);

            var resp = (LoginResponse)login[0];
            Assert.Equal(RestAPIResults.NoError, login[1]);
            // The string form of the stored login request must not contain the plain password.
            Assert.DoesNotContain("s3cret", rest.loginRequest.ToString());
            Assert.Equal(id, ((UserProfile)profile[0]).id);
            // The access server is a ws address on loopback at the stub's port; the log server is
            // the stub's base URL.
            Assert.Equal("ws://127.0.0.1:" + mServer.Port, config.accessServer);
            Assert.Equal(mServer.BaseUrl, config.logServer);
            Assert.Equal(resp.userDevice.id, ((List<UserDevice>)devices[0]).Single().id);
            Assert.Single((List<CloudMeetingRoom>)rooms[0]);
            // After login the client sends a userDevice request with its security key whose body
            // sets displayName to the account name.
            JObject named = mServer.WaitReceived("/api/rest/v3/en/userDevice", 1, r => (string)r["query"]["securityKey"] == resp.securityKey).Single();
            Assert.Equal(user, (string)JObject.Parse((string)named["body"])["displayName"]);

            rest.Logout(user);
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestLogoutResult")[0]);
            // Exactly one request reached the logout endpoint for this account id.
            Assert.Single(mServer.Received("/api/rest/v3/en/" + id + "/logout"));
            rest.getDeviceList();
            // After logout, a device list fetch is refused with E_403_UserPasswordError.
            Assert.Equal(RestAPIResults.E_403_UserPasswordError, rec.Wait("onRestUserDeviceListChanged")[1]);
        }

        [Fact]
        public void SdkAndAnonymousUsersSignInAndReachAConferenceByShareCode()
        {
            var rec = new RestRecorder();
            // Default device type APPSDK, so this RestAPI uses a FakeDatabase.
            RestAPI sdk = rec.NewRestAPI(mServer);
            string ext = StubServer.Unique("ext");
            // sdkGetUser returns the generated userName and password that sdkLogin uses.
            sdk.sdkGetUser(ext, "Carol", "");
            var user = (SDKUserResponse)rec.Wait("onRestSDKUserResponse")[0];
            sdk.sdkLogin(ext, user.userName, user.password);
            Assert.Equal(user.userProfileId, ((LoginResponse)rec.Wait("onRestLoginResult")[0]).userProfile.id);
            // Duration is in milliseconds: 3600000 is one hour.
            sdk.sdkGetConference(ext, new SDKConferenceRequest { meetingName = "Review", duration = 3600000 });
            object[] conf = rec.Wait("onRestSDKConferenceResponse");
            Assert.Equal(RestAPIResults.NoError, conf[1]);
            var meeting = (SDKConferenceResponse)conf[0];
            sdk.sdkLogout();
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestLogoutResult")[0]);

            var guestRec = new RestRecorder();
            RestAPI guest = guestRec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            guest.anonymousLogin("Guest");
            Assert.Equal("Guest", ((UserProfile)guestRec.Wait("onRestUserProfileChanged")[0]).displayName);
            var anon = (LoginResponse)guestRec.Wait("onRestLoginResult")[0];
            // The share code is the last path segment of the conference's shareUrl.
            guest.anonymousCallInfo(meeting.shareUrl.Split('/').Last());
            object[] info = guestRec.Wait("onRestCallUrlInfo");
            Assert.Equal(CallInfoType.ANONYMOUS, info[0]);
            // The call URL is the meeting number followed by "@CONFNO".
            Assert.Equal(meeting.meetingNumber + "@CONFNO", ((CallUrlInfoResponse)info[1]).callUrl);
            Assert.Equal("Review", ((CallUrlInfoResponse)info[1]).displayName);
            guest.anonymousLogout();
            // Anonymous logout hits the logout endpoint of the guest's own profile id.
            Assert.Single(mServer.WaitReceived("/api/rest/v3/en/" + anon.userProfile.id + "/logout", 1));
        }

        [Fact]
        public void RoomLoginsWhileTouchLoginAndLicenceActivationAreRefused()
        {
            var rec = new RestRecorder();
            // BRUCE room devices sign in by serial number and name rather than by password.
            RestAPI room = rec.NewRestAPI(mServer, WinDeviceType.BRUCE);
            string sn = StubServer.Unique("SN");
            room.GalvelioRoomlogin(sn, "ME-90");
            object[] login = rec.Wait("onRestLoginResult");
            var resp = (LoginEPResponse)login[0];
            Assert.Equal(RestAPIResults.NoError, login[1]);
            Assert.Equal(sn, resp.sn);
            Assert.Equal("ME-90", resp.name);
            Assert.Equal(mServer.BaseUrl, ((ServerConfigResponse)rec.Wait("onRestServerConfigChanged")[0]).logServer);
            Assert.NotNull(rec.Wait("onRestDeviceConfigResponse")[0]);
            // The provision uri is the room number followed by "@BRUCE".
            Assert.Equal(resp.number + "@BRUCE", room.getProvision().uri);

            room.GalvelioRoomTouchlogin("machine-1");
            // Touch login and licence activation both fail with a null response and
            // E_400_700001_TouchLicenseInvalid.
            Assert.Equal(new object[] { null, RestAPIResults.E_400_700001_TouchLicenseInvalid }, rec.Wait("onRestLoginResult"));
            room.GalvelioRoomTouchLicenseActive("machine-1", "ABCD-1234");
            Assert.Equal(new object[] { null, RestAPIResults.E_400_700001_TouchLicenseInvalid }, rec.Wait("onRestLicenseActiveResult"));
        }

        [Fact]
        public void CalleesAreLookedUpByUserNumberAndCallUrl()
        {
            string caller = StubServer.Unique("cal");
            mServer.CreateAccount(caller, "pw");
            string bobName = StubServer.Unique("bob");
            long bob = (long)mServer.CreateAccount(bobName, "pw")["id"];
            var rec = new RestRecorder();
            RestAPI rest = rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT);
            rec.SignIn(rest, caller, "pw");

            // Looking up bob's user id yields his conference room as NORMAL info.
            rest.getUserIdCallUrlInfo(bob.ToString());
            object[] room = rec.Wait("onRestCallUrlInfo");
            var roomInfo = (CallUrlInfoResponse)room[1];
            Assert.Equal(CallInfoType.NORMAL, room[0]);
            Assert.Equal("CONFERENCE", roomInfo.numberType);
            // The room number resolves to the same callUrl through both the plain and the SDK
            // lookup.
            rest.getCallUrlInfo(roomInfo.number);
            Assert.Equal(roomInfo.callUrl, ((CallUrlInfoResponse)rec.Wait("onRestCallUrlInfo")[1]).callUrl);
            rest.sdkGetCallUrlInfo(roomInfo.number);
            Assert.Equal(roomInfo.callUrl, ((CallUrlInfoResponse)rec.Wait("onRestCallUrlInfo")[1]).callUrl);
            // With false, an incoming lookup by "{id}@DESK" gives INCOMING with bob's name; with
            // true it gives NORMAL.
            rest.getIncomingCallUrlInfo(bob + "@DESK", false);
            object[] incoming = rec.Wait("onRestCallUrlInfo");
            Assert.Equal(CallInfoType.INCOMING, incoming[0]);
            Assert.Equal(bobName, ((CallUrlInfoResponse)incoming[1]).displayName);
            rest.getIncomingCallUrlInfo(bob + "@DESK", true);
            Assert.Equal(CallInfoType.NORMAL, rec.Wait("onRestCallUrlInfo")[0]);

            // requirePassword makes the conference come back with a password.
            rest.sdkGetConference("ext", new SDKConferenceRequest { meetingName = "Locked", requirePassword = true });
            var locked = (SDKConferenceResponse)rec.Wait("onRestSDKConferenceResponse")[0];
            // Appending "0" makes a password that cannot match.
            rest.validateCalleePassword(locked.meetingNumber, locked.password + "0");
            Assert.Equal(RestAPIResults.E_401_InvalidConfPassword, rec.Wait("onRestValidatePasswordResult")[0]);
            rest.validateCalleePassword(locked.meetingNumber, locked.password);
            Assert.Equal(RestAPIResults.NoError, rec.Wait("onRestValidatePasswordResult")[0]);
        }

        [Fact]
        public void WrongPasswordIsRefusedAsInvalidPassword()
        {
            string user = StubServer.Unique("dan");
            mServer.CreateAccount(user, "right");
            var rec = new RestRecorder();
            rec.NewRestAPI(mServer, WinDeviceType.PC_CLIENT).Login(user, "wrong");
            Assert.Equal(new object[] { null, RestAPIResults.E_400_3080_InvalidPassword }, rec.Wait("onRestLoginResult"));
        }

        [Theory]
        [InlineData(-1, null, RestAPIResults.NoResponse)]
        [InlineData(204, null, RestAPIResults.NoError)]
        [InlineData(400, "{\"errorCode\":3080}", RestAPIResults.E_400_3080_InvalidPassword)]
        [InlineData(400, "{\"errorCode\":700002}", RestAPIResults.E_400_700001_TouchLicenseInvalid)]
        [InlineData(400, "{\"errorCode\":1}", RestAPIResults.E_400_Error)]
        [InlineData(403, "{\"errorCode\":2034}", RestAPIResults.E_403_2034_VertifyCodeError)]
        [InlineData(403, "{\"errorCode\":600001}", RestAPIResults.E_40X_600001_EmailExist)]
        [InlineData(403, null, RestAPIResults.E_403_UserPasswordError)]
        [InlineData(400, "<html>bad gateway</html>", RestAPIResults.E_400_Error)]
        [InlineData(401, null, RestAPIResults.E_401_InvalidConfPassword)]
        [InlineData(410, null, RestAPIResults.E_410_VersionTooLow)]
        [InlineData(300, null, RestAPIResults.ServerError)]
        public void StatusCodesMapToResults(int code, string body, RestAPIResults expected)
        {
            // A negative code passes null; a null body leaves Data null.
            HttpResponse resp = code < 0 ? null : new HttpResponse { Code = code, Data = body == null ? null : Encoding.UTF8.GetBytes(body) };
            // Looked up by name as a non-public instance method; if it is renamed, GetMethod
            // returns null and Invoke throws.
            MethodInfo map = typeof(RestAPI).GetMethod("GetRestResponseStatusCode", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(expected, map.Invoke(new RestRecorder().NewRestAPI(mServer), new object[] { resp }));
        }
    }
}
