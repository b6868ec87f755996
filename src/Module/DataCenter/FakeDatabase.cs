/*
 * Keeps each table as a dictionary or a plain field, so writes take effect at once and getters
 * read them back. Update calls insert or replace by the record's own key, and single-record
 * deletes do nothing when the key is absent. Lookups of a missing key return an empty list or a
 * new default object rather than null. Login users and call records are linked, so removing users
 * also removes their records. No lock guards the dictionaries, so concurrent calls have to be
 * serialized by the caller.
 */
using System.Collections.Generic;
using System.Linq;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;

namespace VellaLix.Module.DataCenter
{
    /// <summary>
    /// A database without a file, for APPSDK: what a caller writes is kept in memory and read back.
    /// It has no callbacks object, so the getters that answer through callbacks answer nothing.
    /// </summary>
    public class FakeDatabase : IDatabaseMgr
    {
        /// <summary>
        /// Starts as the JSON of a default DBProxyInfo, with an empty host and port -1.
        /// </summary>
        private string mProxyInfo = new DBProxyInfo().ToString();
        /// <summary>
        /// Empty until updateServerAddress is called; its isDefault flag is not kept.
        /// </summary>
        private string mServerAddress = "";
        private int mDBVersion = 0;
        private long mNotificationFloor = 0;
        /// <summary>
        /// Holds the JSON text written by updateCustomerConfig; null until then.
        /// </summary>
        private string mCustomerConfig = null;
        private DBGalvelioRoomConfig mGalvelioRoomConfig = null;
        /// <summary>
        /// Group id to member user ids, kept free of repeats by updateEntGroupConInfo.
        /// </summary>
        private Dictionary<string, List<string>> mEntGroups = new Dictionary<string, List<string>>();
        /// <summary>
        /// Contacts by id, so writing a contact with a known id replaces the old one.
        /// </summary>
        private Dictionary<string, DBEnterpriseContactInfo> mEntContacts = new Dictionary<string, DBEnterpriseContactInfo>();
        private Dictionary<string, EnterpriseContactVersion> mContactsVersions = new Dictionary<string, EnterpriseContactVersion>();
        private Dictionary<string, DBAppSettingsInfo> mAppSettings = new Dictionary<string, DBAppSettingsInfo>();
        /// <summary>
        /// Location, then preset index, to preset; see putEntry and removeEntry.
        /// </summary>
        private Dictionary<string, Dictionary<int, DBCameraPresetInfo>> mCameraPresets = new Dictionary<string, Dictionary<int, DBCameraPresetInfo>>();
        private Dictionary<string, DBCameraParamSettingInfo> mCameraSettings = new Dictionary<string, DBCameraParamSettingInfo>();
        private Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> mCameraAutoSwitches = new Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>>();
        private Dictionary<string, DBLoginUserInfo> mLoginUsers = new Dictionary<string, DBLoginUserInfo>();
        private Dictionary<string, DBCallRecordInfo> mCallRecords = new Dictionary<string, DBCallRecordInfo>();
        /// <summary>
        /// Schedules by id; hasScheduleById reads this map.
        /// </summary>
        private Dictionary<string, DBScheduleInfo> mSchedules = new Dictionary<string, DBScheduleInfo>();

        public void shutdown() { }
        public string getProxyInfo() { return mProxyInfo; }
        /// <summary>
        /// Only the string is stored; isDefault has no effect here.
        /// </summary>
        public void updateProxyInfo(string proxyStr, bool isDefault) { mProxyInfo = proxyStr; }

        public List<string> getEntGroupConInfo(string groupId)
        {
            List<string> userIds;
            // Returns a copy, so a caller editing the list does not change the store; an unknown
            // group gives an empty list.
            return mEntGroups.TryGetValue(groupId, out userIds) ? new List<string>(userIds) : new List<string>();
        }

        public void updateEntGroupConInfo(string groupId, List<string> userIds)
        {
            List<string> members = getEntGroupConInfo(groupId);
            // Existing members keep their order and new ids are appended, e.g. [a, b] merged with
            // [b, c] gives [a, b, c].
            members.AddRange(userIds.Where(id => !members.Contains(id)));
            mEntGroups[groupId] = members;
        }

        public void deleteEntGroupConInfo(string groupId, List<string> userIds)
        {
            // Rewrites the group without the given ids; even for an unknown group, an empty list
            // is stored.
            mEntGroups[groupId] = getEntGroupConInfo(groupId).Where(id => !userIds.Contains(id)).ToList();
        }

        public void clearAllEntGroupConInfo() { mEntGroups.Clear(); }

        public Dictionary<string, List<DBEnterpriseContactInfo>> getEntConInfo(string[] types)
        {
            // Distinct keeps a repeated type from making ToDictionary throw on a duplicate key;
            // each type maps to its own sorted list, empty when none match.
            return types.Distinct().ToDictionary(type => type, type => getEntConInfo(type));
        }

        public List<DBEnterpriseContactInfo> getEntConInfo(string type)
        {
            // Matches deviceType exactly and sorts by name.
            return mEntContacts.Values.Where(info => info.deviceType == type).OrderBy(info => info.name).ToList();
        }

        /// <summary>
        /// Each contact goes through the single-contact overload, so a later element with the same
        /// id wins.
        /// </summary>
        public void updateEntConInfo(List<DBEnterpriseContactInfo> contactList) { contactList.ForEach(updateEntConInfo); }
        public void updateEntConInfo(DBEnterpriseContactInfo info) { mEntContacts[info.id] = info; }
        public void deleteEntConInfo(List<string> Ids) { Ids.ForEach(deleteEntConInfo); }
        public void deleteEntConInfo(string Id) { mEntContacts.Remove(Id); }
        public void clearAllEntConInfo() { mEntContacts.Clear(); }
        public void clearAllEntConVer() { mContactsVersions.Clear(); }

        public void updateContactsVersion(EnterpriseContactVersion info) { mContactsVersions[info.userID] = info; }

        public EnterpriseContactVersion getContactsVersion(string userID)
        {
            EnterpriseContactVersion info;
            // A missing user gets a fresh default object each call, so changing it stores nothing.
            return mContactsVersions.TryGetValue(userID, out info) ? info : new EnterpriseContactVersion();
        }

        public void updateAppSettingsInfo(DBAppSettingsInfo appSettingInfo) { mAppSettings[appSettingInfo.userId] = appSettingInfo; }

        public DBAppSettingsInfo getAppSettingsInfo(string userID)
        {
            DBAppSettingsInfo info;
            // Same as getContactsVersion: a missing user gets a new default object, not null.
            return mAppSettings.TryGetValue(userID, out info) ? info : new DBAppSettingsInfo();
        }

        public void updateDBVersion(int ver) { mDBVersion = ver; }
        public int getDBVersion() { return mDBVersion; }
        public void updateServerAddress(string address, bool isDefault) { mServerAddress = address; }
        public string getServerAddress() { return mServerAddress; }
        public DBGalvelioRoomConfig getGalvelioRoomConfig() { return mGalvelioRoomConfig; }
        /// <summary>
        /// waitDone has no effect because every write here completes at once.
        /// </summary>
        public void updateGalvelioRoomConfig(DBGalvelioRoomConfig config, bool waitDone = false) { mGalvelioRoomConfig = config; }

        public void clearCameraPreset() { mCameraPresets.Clear(); }

        public void delCameraPreSet(string location, int index) { removeEntry(mCameraPresets, location, index); }
        public void updateCameraPreset(string location, int index, DBCameraPresetInfo config) { putEntry(mCameraPresets, location, index, config); }

        /// <summary>
        /// Returns the live dictionary, not a copy, so caller changes alter the store.
        /// </summary>
        public Dictionary<string, Dictionary<int, DBCameraPresetInfo>> getCameraPresetDict() { return mCameraPresets; }
        public void clearAllCameraSetting() { mCameraSettings.Clear(); }
        public void delCameraSetting(string KeyId) { mCameraSettings.Remove(KeyId); }
        public void updateCameraSetting(DBCameraParamSettingInfo config) { mCameraSettings[config.mCameraKeyId] = config; }
        /// <summary>
        /// A snapshot list; changes to it do not touch the store.
        /// </summary>
        public List<DBCameraParamSettingInfo> getAllCameraSetting() { return mCameraSettings.Values.ToList(); }
        public void clearCameraAutoSwitchConfig() { mCameraAutoSwitches.Clear(); }

        public void delCameraAutoSwitch(string location, int micChannel) { removeEntry(mCameraAutoSwitches, location, micChannel); }
        public void updateCameraAutoSwitch(string location, int micChannel, DBCameraAutoSwitchInfo info) { putEntry(mCameraAutoSwitches, location, micChannel, info); }

        /// <summary>
        /// Like getCameraPresetDict, this hands out the live dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> getCameraAutoSwitchDict() { return mCameraAutoSwitches; }
        public void updateNotificationFloor(long floor) { mNotificationFloor = floor; }
        public long getNotificationFloor() { return mNotificationFloor; }
        public void getLoginUserList() { }
        public void updateLoginUser(DBLoginUserInfo userInfo) { mLoginUsers[userInfo.userID] = userInfo; }

        public void deleteLoginUser(string userID)
        {
            mLoginUsers.Remove(userID);
            // Deleting a user also drops every call record whose userID matches.
            clearCallRecordInfoByUser(userID);
        }

        public void clearAllLoginUser()
        {
            mLoginUsers.Clear();
            // Call records belong to users, so clearing all users clears all records too.
            mCallRecords.Clear();
        }

        public void getLoginUser(string userID) { }
        public void getCallRecordInfoList(string userID) { }
        public void updateCallRecordInfo(DBCallRecordInfo callInfo) { mCallRecords[callInfo.id] = callInfo; }
        public void deleteCallRecordInfo(string recordID) { mCallRecords.Remove(recordID); }

        public void clearCallRecordInfoByUser(string userID)
        {
            // ToList copies the matching keys first, because removing from a Dictionary while
            // enumerating it throws.
            foreach (string id in mCallRecords.Where(record => record.Value.userID == userID).Select(record => record.Key).ToList())
            {
                mCallRecords.Remove(id);
            }
        }

        public void clearAllCallRecordInfo(bool waitDone = false) { mCallRecords.Clear(); }
        public bool hasScheduleById(string id) { return mSchedules.ContainsKey(id); }
        public void getScheduleInfoList(string yearWeek) { }
        public void updateScheduleInfo(DBScheduleInfo scheduleInfo) { mSchedules[scheduleInfo.id] = scheduleInfo; }
        public void deleteScheduleInfo(string id) { mSchedules.Remove(id); }
        /// <summary>
        /// Stored as JSON text, and getCustomerConfig returns that text rather than an object.
        /// </summary>
        public void updateCustomerConfig(DBCustomerInfo info) { mCustomerConfig = JsonUtil.toJson(info); }
        public string getCustomerConfig() { return mCustomerConfig; }

        /// <summary>
        /// Camera presets and auto-switch entries are kept per location, then per number.
        /// </summary>
        private static void putEntry<T>(Dictionary<string, Dictionary<int, T>> byLocation, string location, int number, T value)
        {
            // Creates the inner dictionary on first use, e.g. putEntry on an empty map with
            // "room", 2 and p gives {"room": {2: p}}.
            if (!byLocation.ContainsKey(location))
            {
                byLocation[location] = new Dictionary<int, T>();
            }
            byLocation[location][number] = value;
        }

        private static void removeEntry<T>(Dictionary<string, Dictionary<int, T>> byLocation, string location, int number)
        {
            if (byLocation.ContainsKey(location))
            {
                // Removing the last number leaves an empty inner dictionary, so the location still
                // appears in the dictionaries handed out by the getters.
                byLocation[location].Remove(number);
            }
        }
    }
}
