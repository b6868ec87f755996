/*
 * Checks that DatabaseMgr's data survives a write and a read back, using a database in a fresh
 * temp folder for each test. Writes go through update, delete and clear calls. Some reads return
 * values directly, but list reads (login users, schedules, call records) arrive later through the
 * Recorder callbacks, so the tests call drain before reading them. The tests also pin down
 * ordering, replacement on a repeated key, and what an empty table gives: null for camera
 * dictionaries and settings, an empty list for group contacts, and a blank object for app
 * settings. Rows must also persist when a second manager opens the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VellaLix.Module.DataCenter;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using Xunit;

namespace VellaLix.Tests
{
    public class DatabaseMgrTests : IDisposable
    {
        /// <summary>
        /// Keeps the last list each callback delivered, while onDBGetLoginUserResult is ignored.
        /// The fields are read only after drain.
        /// </summary>
        private class Recorder : IDatabaseMgrCallbacks
        {
            public List<DBLoginUserInfo> mUsers;
            public List<DBCallRecordInfo> mCalls;
            public List<DBScheduleInfo> mSchedules;

            public void onDBGetLoginUserListResult(List<DBLoginUserInfo> userList) { mUsers = userList; }
            public void onDBGetLoginUserResult(DBLoginUserInfo userInfo) { }
            public void onDBGetCallRecordInfoListResult(List<DBCallRecordInfo> callRecordList) { mCalls = callRecordList; }
            public void onDBScheduleInfoListResult(List<DBScheduleInfo> scheduleInfoList) { mSchedules = scheduleInfoList; }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder and
        /// database.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "vellalix-db-" + Guid.NewGuid().ToString("N"));
        private readonly Recorder mRecorder = new Recorder();
        private DatabaseMgr mDb;

        public DatabaseMgrTests()
        {
            Directory.CreateDirectory(mFolder);
            // drain right away, so any work queued while the manager opens is done before the test
            // starts.
            mDb = new DatabaseMgr(mRecorder, mFolder);
            drain();
        }

        public void Dispose()
        {
            // Shut the manager down before deleting its folder.
            mDb.shutdown();
            Directory.Delete(mFolder, true);
        }

        // getServerAddress waits on the DbMgrThread; the second call also waits for what the queued
        // work posted in turn.
        private void drain()
        {
            mDb.getServerAddress();
            mDb.getServerAddress();
        }

        [Fact]
        public void NewFileIsAtVersionOne()
        {
            Assert.Equal(1, mDb.getDBVersion());
        }

        [Fact]
        public void KeepsServerAddress()
        {
            // An address that was never set reads as the empty string, not null.
            Assert.Equal("", mDb.getServerAddress());
            mDb.updateServerAddress("https://127.0.0.1:8443", false);
            Assert.Equal("https://127.0.0.1:8443", mDb.getServerAddress());
        }

        [Fact]
        public void KeepsRoomConfig()
        {
            // With no room config stored, the result is null.
            Assert.Null(mDb.getGalvelioRoomConfig());
            DBGalvelioRoomConfig config = new DBGalvelioRoomConfig { mSerialNumber = "SN1", mDeviceName = "Room", mIsDhcp = false, mVolmueValue = 70 };
            mDb.updateGalvelioRoomConfig(config);
            drain();
            config.mLanguage = "en";
            config.mOOBFlag = false;
            config.mLocalViewMirror = true;
            config.mSysSleepTime = 30;
            // The same object is written twice, first partly and then after more fields are set,
            // and Equal checks the stored config against its final state.
            mDb.updateGalvelioRoomConfig(config, true);
            Assert.True(config.Equal(mDb.getGalvelioRoomConfig()));
        }

        [Fact]
        public void KeepsCustomerConfig()
        {
            mDb.updateCustomerConfig(new DBCustomerInfo { mCustomerTitle = "First" });
            mDb.updateCustomerConfig(new DBCustomerInfo { mCustomerTitle = "Board", mMaxDisplayScreen = 9 });
            // getCustomerConfig returns JSON text; the second update replaced the first, so the
            // title is "Board" and the max display screen is 9.
            DBCustomerInfo info = (DBCustomerInfo)JsonUtil.toObject(mDb.getCustomerConfig(), typeof(DBCustomerInfo));
            Assert.Equal(("Board", 9), (info.mCustomerTitle, info.mMaxDisplayScreen));
        }

        [Fact]
        public void KeepsProxy()
        {
            // With no proxy stored, the result equals the text of a default DBProxyInfo.
            Assert.Equal(new DBProxyInfo().ToString(), mDb.getProxyInfo());
            string proxy = new DBProxyInfo { host = "127.0.0.1", port = 3128 }.ToString();
            mDb.updateProxyInfo(proxy, false);
            Assert.Equal(proxy, mDb.getProxyInfo());
        }

        [Fact]
        public void KeepsCameraPresets()
        {
            // Presets are keyed by camera name and then preset number. Writing front/1 again
            // replaces 10 with 11 and adds the image path, while front/2 stays 20.
            mDb.updateCameraPreset("front", 1, new DBCameraPresetInfo { mCameraPanPos = 10 });
            mDb.updateCameraPreset("front", 2, new DBCameraPresetInfo { mCameraPanPos = 20 });
            mDb.updateCameraPreset("front", 1, new DBCameraPresetInfo { mCameraPanPos = 11, mCurPosImageCapturePath = "p.png" });
            mDb.updateCameraPreset("back", 1, new DBCameraPresetInfo());
            drain();
            Dictionary<int, DBCameraPresetInfo> front = mDb.getCameraPresetDict()["front"];
            Assert.Equal((11, "p.png", 20), (front[1].mCameraPanPos, front[1].mCurPosImageCapturePath, front[2].mCameraPanPos));
            mDb.delCameraPreSet("front", 2);
            drain();
            // Deleting front/2 leaves only preset 1 under front.
            Assert.Equal(new[] { 1 }, mDb.getCameraPresetDict()["front"].Keys);
            mDb.clearCameraPreset();
            drain();
            // After clearing, the dictionary is null rather than empty.
            Assert.Null(mDb.getCameraPresetDict());
        }

        [Fact]
        public void KeepsCameraSettings()
        {
            mDb.updateCameraSetting(new DBCameraParamSettingInfo { mCameraKeyId = "cam1", mBrightness = 5 });
            mDb.updateCameraSetting(new DBCameraParamSettingInfo { mCameraKeyId = "cam2" });
            DBCameraParamSettingInfo changed = new DBCameraParamSettingInfo { mCameraKeyId = "cam1", mBrightness = 7, mFlipVertical = true };
            mDb.updateCameraSetting(changed);
            // Settings are keyed by mCameraKeyId, so the second cam1 write replaces the first, and
            // Equals compares it with the stored one.
            Assert.True(changed.Equals(mDb.getAllCameraSetting().Single(s => s.mCameraKeyId == "cam1")));
            mDb.delCameraSetting("cam1");
            Assert.Equal("cam2", mDb.getAllCameraSetting().Single().mCameraKeyId);
            mDb.clearAllCameraSetting();
            // After clearing, the list is null rather than empty.
            Assert.Null(mDb.getAllCameraSetting());
        }

        [Fact]
        public void KeepsCameraAutoSwitch()
        {
            mDb.updateCameraAutoSwitch("left", 1, new DBCameraAutoSwitchInfo { mCameraLocation = "front" });
            mDb.updateCameraAutoSwitch("left", 2, new DBCameraAutoSwitchInfo { mCameraLocation = "back" });
            mDb.updateCameraAutoSwitch("left", 1, new DBCameraAutoSwitchInfo { mCameraLocation = "side", mIsPrimaryCamera = true });
            drain();
            DBCameraAutoSwitchInfo info = mDb.getCameraAutoSwitchDict()["left"][1];
            // The second left/1 write replaced location "front" with "side" and set the primary
            // flag.
            Assert.Equal(("side", true), (info.mCameraLocation, info.mIsPrimaryCamera));
            mDb.delCameraAutoSwitch("left", 2);
            drain();
            Assert.Equal(new[] { 1 }, mDb.getCameraAutoSwitchDict()["left"].Keys);
            mDb.clearCameraAutoSwitchConfig();
            drain();
            // After clearing, the dictionary is null rather than empty.
            Assert.Null(mDb.getCameraAutoSwitchDict());
        }

        [Fact]
        public void ListsLoginUsers()
        {
            mDb.updateLoginUser(new DBLoginUserInfo { userID = "ann", password = "pw", date = 1700000000000 });
            mDb.updateLoginUser(new DBLoginUserInfo { userID = "bob" });
            // This write for ann replaces her row: it sets no password, so the password reads back
            // as the empty string, while storePassword, autoLogin and date come from this write.
            mDb.updateLoginUser(new DBLoginUserInfo { userID = "ann", storePassword = true, autoLogin = false, date = 1700000000001 });
            mDb.deleteLoginUser("bob");
            // The list comes back through onDBGetLoginUserListResult, so drain runs before mUsers
            // is read; bob was deleted, leaving ann alone.
            mDb.getLoginUserList();
            drain();
            DBLoginUserInfo ann = Assert.Single(mRecorder.mUsers);
            Assert.Equal(("ann", "", true, false, 1700000000001L), (ann.userID, ann.password, ann.storePassword, ann.autoLogin, ann.date));
        }

        [Fact]
        public void ListsSchedulesOfAWeek()
        {
            mDb.updateScheduleInfo(new DBScheduleInfo { id = "s1", yearWeek = "2024-10", startTime = 2000, title = "Late" });
            mDb.updateScheduleInfo(new DBScheduleInfo { id = "s2", yearWeek = "2024-10", startTime = 1000 });
            mDb.updateScheduleInfo(new DBScheduleInfo { id = "s3", yearWeek = "2024-11", startTime = 1500 });
            mDb.updateScheduleInfo(new DBScheduleInfo { id = "s1", yearWeek = "2024-10", startTime = 3000, title = "Later", owner = 42 });
            // Only week 2024-10 is listed, sorted by startTime: s2 (1000) comes before s1, whose
            // rewrite moved it from 2000 to 3000 and changed its title and owner.
            mDb.getScheduleInfoList("2024-10");
            drain();
            Assert.Equal(new[] { "s2", "s1" }, mRecorder.mSchedules.Select(s => s.id));
            DBScheduleInfo s1 = mRecorder.mSchedules[1];
            Assert.Equal(("Later", 3000L, 42L), (s1.title, s1.startTime, s1.owner));
            // hasScheduleById finds s3 although it is in another week; drain runs after the delete
            // and before checking again.
            Assert.True(mDb.hasScheduleById("s3"));
            mDb.deleteScheduleInfo("s3");
            drain();
            Assert.False(mDb.hasScheduleById("s3"));
        }

        [Fact]
        public void ListsCallRecordsByUser()
        {
            mDb.updateCallRecordInfo(new DBCallRecordInfo { id = "c1", userID = "ann", dialNumber = "100", date = 5, type = 2 });
            mDb.updateCallRecordInfo(new DBCallRecordInfo { id = "c2", userID = "bob" });
            mDb.updateCallRecordInfo(new DBCallRecordInfo { id = "c1", userID = "ann", dialNumber = "101", needPassword = true, date = 6, type = 2 });
            // Only ann's records are listed, and the second c1 write replaced the first.
            mDb.getCallRecordInfoList("ann");
            drain();
            DBCallRecordInfo call = Assert.Single(mRecorder.mCalls);
            Assert.Equal(("c1", "101", true, 6L, 2), (call.id, call.dialNumber, call.needPassword, call.date, call.type));
            mDb.clearCallRecordInfoByUser("ann");
            // An empty user id here returns bob's c2, the only record left after ann's were
            // cleared.
            mDb.getCallRecordInfoList("");
            drain();
            Assert.Equal("c2", Assert.Single(mRecorder.mCalls).id);
        }

        [Fact]
        public void KeepsAppSettings()
        {
            mDb.updateAppSettingsInfo(new DBAppSettingsInfo { userId = "ann", displayName = "Ann", videoInID = "cam" });
            mDb.updateAppSettingsInfo(new DBAppSettingsInfo { userId = "ann", displayName = "Ann B", videoInID = "cam2" });
            // The second write for ann replaced her display name and camera.
            DBAppSettingsInfo info = mDb.getAppSettingsInfo("ann");
            Assert.Equal(("ann", "Ann B", "cam2"), (info.userId, info.displayName, info.videoInID));
            // An unknown user gives an object with an empty userId, not null.
            Assert.Equal("", mDb.getAppSettingsInfo("bob").userId);
        }

        [Fact]
        public void KeepsContactsAndVersion()
        {
            // Contacts are inserted as a list, then one is rewritten by its id and one is deleted.
            mDb.updateEntConInfo(new List<DBEnterpriseContactInfo>
            {
                new DBEnterpriseContactInfo("1", "u1", "100", "Zoe", "", "room"),
                new DBEnterpriseContactInfo("2", "u2", "200", "Bea", "", "room"),
                new DBEnterpriseContactInfo("3", "u3", "300", "Cy", "", "phone")
            });
            mDb.updateEntConInfo(new DBEnterpriseContactInfo("2", "u2", "201", "bea", "", "room"));
            mDb.deleteEntConInfo("3");
            // Contacts come back grouped by the last constructor argument. The room group must
            // list "bea" before "Zoe", and phone has no key at all once its only contact is gone.
            Dictionary<string, List<DBEnterpriseContactInfo>> dict = mDb.getEntConInfo(new[] { "room", "phone" });
            Assert.Equal(new[] { "bea", "Zoe" }, dict["room"].Select(c => c.name));
            Assert.False(dict.ContainsKey("phone"));
            // Versions are kept per userID, so the e2 write replaces e1 for u1.
            mDb.updateContactsVersion(new EnterpriseContactVersion { userID = "u1", enterpriseId = "e1", vs = 3 });
            mDb.updateContactsVersion(new EnterpriseContactVersion { userID = "u1", enterpriseId = "e2", vs = 4 });
            EnterpriseContactVersion version = mDb.getContactsVersion("u1");
            Assert.Equal(("e2", 4), (version.enterpriseId, version.vs));
        }

        [Fact]
        public void KeepsGroupContacts()
        {
            // After g7 gets u2 again and loses u1, only u2 remains, and g8 is untouched.
            mDb.updateEntGroupConInfo("g7", new List<string> { "u1", "u2" });
            mDb.updateEntGroupConInfo("g8", new List<string> { "u1" });
            mDb.updateEntGroupConInfo("g7", new List<string> { "u2" });
            mDb.deleteEntGroupConInfo("g7", new List<string> { "u1" });
            Assert.Equal(new[] { "u2" }, mDb.getEntGroupConInfo("g7"));
            Assert.Equal(new[] { "u1" }, mDb.getEntGroupConInfo("g8"));
            mDb.clearAllEntGroupConInfo();
            // After clearing, a group reads as an empty list, unlike the camera dictionaries,
            // which become null.
            Assert.Empty(mDb.getEntGroupConInfo("g8"));
        }

        [Fact]
        public void SecondManagerOnTheFileKeepsItsRows()
        {
            mDb.updateServerAddress("https://127.0.0.1:1", false);
            mDb.updateLoginUser(new DBLoginUserInfo { userID = "ann" });
            // drain lets the queued login-user write land before shutdown; a new manager on the
            // same folder must then read both the address and the user back.
            drain();
            mDb.shutdown();
            mDb = new DatabaseMgr(mRecorder, mFolder);
            Assert.Equal("https://127.0.0.1:1", mDb.getServerAddress());
            mDb.getLoginUserList();
            drain();
            Assert.Equal("ann", Assert.Single(mRecorder.mUsers).userID);
        }

        [Fact]
        public void QuotedValuesSurviveEscaping()
        {
            // Apostrophes appear in the id, user id, name and type. The second write must find the
            // same row by its quoted id, leaving a single contact of type "it's".
            DBEnterpriseContactInfo contact = new DBEnterpriseContactInfo("o'1", "u'1", "1", "O'Neil", "", "it's");
            mDb.updateEntConInfo(contact);
            contact.name = "O'Neil Jr";
            mDb.updateEntConInfo(contact);
            Assert.Equal("O'Neil Jr", Assert.Single(mDb.getEntConInfo("it's")).name);
        }
    }
}
