/*
 * Implements the RestAPI and database callback interfaces for tests. Each RestAPI callback is
 * recorded as its name and arguments in one list guarded by a lock; database callbacks are
 * ignored. Callbacks may arrive on other threads: add appends and pulses the lock. Wait blocks on
 * the same lock until a record with the requested name exists, then removes and returns it, so
 * each record is consumed once and records of one name come back oldest first. Seen only looks.
 * NewRestAPI and SignIn hold the setup the test classes share.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using VellaLix.Module.DataCenter;
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;

namespace VellaLix.Tests
{
    /// <summary>
    /// Records every RestAPI (and database) callback by method name; Wait takes the oldest unread one
    /// of a name.
    /// </summary>
    public class RestRecorder : IRestAPICallBacks, IDatabaseMgrCallbacks
    {
        /// <summary>
        /// List order is arrival order, so FindIndex finds the oldest record of a name; the list
        /// also serves as the monitor object.
        /// </summary>
        private readonly List<KeyValuePair<string, object[]>> mCalls = new List<KeyValuePair<string, object[]>>();

        /// <summary>
        /// Builds RestAPI as GalvelioServiceImpl does (FakeDatabase for APPSDK, else DatabaseMgr on a
        /// new folder) and points it at the stand-in.
        /// </summary>
        public RestAPI NewRestAPI(StubServer server, WinDeviceType type = WinDeviceType.APPSDK, IDatabaseMgr db = null)
        {
            // Only when no database is passed: APPSDK gets FakeDatabase, every other type gets a
            // DatabaseMgr with this recorder as its callbacks on a new data folder.
            db = db ?? (type == WinDeviceType.APPSDK ? new FakeDatabase() : (IDatabaseMgr)new DatabaseMgr(this, server.NewDataFolder()));
            // Waits for the tables that DatabaseMgr makes on its own thread; its direct calls don't.
            db.getServerAddress();
            var rest = new RestAPI(this, db, type);
            // Points every request at the stub's base URL.
            rest.setServerAddress(server.BaseUrl);
            return rest;
        }

        /// <summary>
        /// Returns the argument array of the oldest unread record with this name, waiting up to
        /// timeoutMs (15 s by default) for one to arrive.
        /// </summary>
        public object[] Wait(string name, int timeoutMs = 15000)
        {
            // The deadline is fixed once, so wake-ups caused by records of other names don't
            // extend it.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (mCalls)
            {
                while (true)
                {
                    int i = mCalls.FindIndex(c => c.Key == name);
                    if (i >= 0)
                    {
                        object[] args = mCalls[i].Value;
                        mCalls.RemoveAt(i);
                        return args;
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("no " + name);
                    }
                    // Monitor.Wait releases the lock so add can run, and returns on PulseAll or
                    // when the remaining time ends; the loop then searches again. For example, a
                    // record arriving after 2 s is found on the next pass.
                    Monitor.Wait(mCalls, left);
                }
            }
        }

        /// <summary>
        /// Unlike Wait it doesn't remove the record, so a later Wait can still take it.
        /// </summary>
        public bool Seen(string name)
        {
            lock (mCalls)
            {
                return mCalls.Exists(c => c.Key == name);
            }
        }

        private void add(string name, params object[] args)
        {
            lock (mCalls)
            {
                mCalls.Add(new KeyValuePair<string, object[]>(name, args));
                // PulseAll rather than Pulse, because several threads may be waiting for different
                // names and each must recheck.
                Monitor.PulseAll(mCalls);
            }
        }

        /// <summary>
        /// Arguments are stored in parameter order, so tests read them by index, for example [1]
        /// for the result of onRestLoginResult.
        /// </summary>
        public void onRestLoginResult(object resp, RestAPIResults result) => add(nameof(onRestLoginResult), resp, result);
        public void onRestLogoutResult(RestAPIResults result) => add(nameof(onRestLogoutResult), result);
        public void onRestLicenseActiveResult(object resp, RestAPIResults result) => add(nameof(onRestLicenseActiveResult), resp, result);
        public void onRestCallUrlInfo(CallInfoType type, CallUrlInfoResponse urlInfo, RestAPIResults result) => add(nameof(onRestCallUrlInfo), type, urlInfo, result);
        public void onRestGalvelioNumberChanged(string number, RestAPIResults result) => add(nameof(onRestGalvelioNumberChanged), number, result);
        public void onRestUserDeviceListChanged(List<UserDevice> devices, RestAPIResults result) => add(nameof(onRestUserDeviceListChanged), devices, result);
        public void onRestCloudMeetingListChanged(List<CloudMeetingRoom> rooms, RestAPIResults result) => add(nameof(onRestCloudMeetingListChanged), rooms, result);
        public void onRestHtml5UrlChanged(Html5Urls h5Urls) => add(nameof(onRestHtml5UrlChanged), h5Urls);
        public void onRestServerConfigChanged(ServerConfigResponse serverConfig) => add(nameof(onRestServerConfigChanged), serverConfig);
        public void onRestUpgradeEvent(VersionResponse version, RestAPIResults result) => add(nameof(onRestUpgradeEvent), version, result);
        public void onRestUserProfileChanged(UserProfile userProfile, bool isEnterprise, UserDevice userDevice) => add(nameof(onRestUserProfileChanged), userProfile, isEnterprise, userDevice);
        public void onRestValidatePasswordResult(RestAPIResults result) => add(nameof(onRestValidatePasswordResult), result);
        public void onRestEnterpriseContactsResult(EntContResponse enterpriseContacts, RestAPIResults result) => add(nameof(onRestEnterpriseContactsResult), enterpriseContacts, result);
        public void onRestRecordAuthResult(RecordAuthor recordAuthor, RestAPIResults result) => add(nameof(onRestRecordAuthResult), recordAuthor, result);
        public void onRestChargeStorageResult(ChargeStorage chargeStorage, RestAPIResults result) => add(nameof(onRestChargeStorageResult), chargeStorage, result);
        public void onRestLocalTimeError(RestAPIResults result) => add(nameof(onRestLocalTimeError), result);
        public void onRestChangedPasswordResult(string newPass, RestAPIResults result) => add(nameof(onRestChangedPasswordResult), newPass, result);
        public void onRestVerifyVerficationCodeResult(RestAPIResults result) => add(nameof(onRestVerifyVerficationCodeResult), result);
        public void onRestGetVerficationCodeResult(RestAPIResults result) => add(nameof(onRestGetVerficationCodeResult), result);
        public void onRestRegisterResult(RestAPIResults result) => add(nameof(onRestRegisterResult), result);
        public void onRestBindEmailResult(RestAPIResults result) => add(nameof(onRestBindEmailResult), result);
        public void onRestCheckRegisterFormatResult(RestAPIResults result) => add(nameof(onRestCheckRegisterFormatResult), result);
        public void onRestSDKUserResponse(SDKUserResponse resp, RestAPIResults err) => add(nameof(onRestSDKUserResponse), resp, err);
        public void onRestSDKConferenceResponse(SDKConferenceResponse resp, RestAPIResults err) => add(nameof(onRestSDKConferenceResponse), resp, err);
        public void onRestDeviceConfigResponse(DeviceConfigs configs) => add(nameof(onRestDeviceConfigResponse), configs);
        public void onRestCustomConfigResponse(CustomConfigs customCfg) => add(nameof(onRestCustomConfigResponse), customCfg);
        /// <summary>
        /// Database callbacks record nothing, so Wait never sees them.
        /// </summary>
        public void onDBGetLoginUserListResult(List<DBLoginUserInfo> userList) { }
        public void onDBGetLoginUserResult(DBLoginUserInfo userInfo) { }
        public void onDBGetCallRecordInfoListResult(List<DBCallRecordInfo> callRecordList) { }
        public void onDBScheduleInfoListResult(List<DBScheduleInfo> scheduleInfoList) { }

        /// <summary>
        /// Signs in with Login and takes the callbacks of the fetches queued after it; returns the
        /// login reply.
        /// </summary>
        public LoginResponse SignIn(RestAPI rest, string account, string password)
        {
            rest.Login(account, password);
            object[] r = Wait(nameof(onRestLoginResult));
            // Any result other than NoError throws, naming the result, instead of waiting for
            // follow-up callbacks that may never come.
            if (!RestAPIResults.NoError.Equals(r[1]))
            {
                throw new InvalidOperationException("login refused: " + r[1]);
            }
            // The five follow-up callbacks are taken by name, in any arrival order, so that a
            // later Wait in the test gets a fresh record, not one left over from sign-in.
            foreach (string fetch in new[] { nameof(onRestUserProfileChanged), nameof(onRestServerConfigChanged), nameof(onRestDeviceConfigResponse), nameof(onRestUserDeviceListChanged), nameof(onRestCloudMeetingListChanged) })
            {
                Wait(fetch);
            }
            return (LoginResponse)r[0];
        }
    }
}
