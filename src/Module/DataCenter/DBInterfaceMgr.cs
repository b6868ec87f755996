/*
 * Declares the storage operations that upper layers call on the database manager, and the
 * callbacks through which it hands back some results. Most record kinds get update, get, delete
 * and clear methods. The kinds are proxy and server address, enterprise groups and contacts with
 * their version, app settings, room config, camera presets, settings and auto switch, login users,
 * call records and schedules. Queries with a return type answer directly. The four void get
 * methods for login users, call records and schedules each have a counterpart in
 * IDatabaseMgrCallbacks that carries the matching record or list.
 */
using VellaLix.Service.Types;
using System.Collections.Generic;

namespace VellaLix.Module.DataCenter
{
    // Express DB interface needed by upper layer.
    public interface IDatabaseMgr
    {
        void shutdown();
        string getProxyInfo();
        void updateProxyInfo(string proxyStr, bool isDefault);

        List<string> getEntGroupConInfo(string groupId);
        void updateEntGroupConInfo(string groupId, List<string> userIds);
        void deleteEntGroupConInfo(string groupId, List<string> userIds);
        void clearAllEntGroupConInfo();

        /// <summary>
        /// The array overload returns several lists at once under string keys in a dictionary. The
        /// string overload returns a single list for one type.
        /// </summary>
        Dictionary<string, List<DBEnterpriseContactInfo>> getEntConInfo(string[] types);
        List<DBEnterpriseContactInfo> getEntConInfo(string type);
        void updateEntConInfo(List<DBEnterpriseContactInfo> contactList);
        void updateEntConInfo(DBEnterpriseContactInfo info);
        /// <summary>
        /// Deletion takes ids either as a list or one at a time, mirroring the two update overloads
        /// above.
        /// </summary>
        void deleteEntConInfo(List<string> Ids);
        void deleteEntConInfo(string Id);
        void clearAllEntConInfo();
        void clearAllEntConVer();

        void updateContactsVersion(EnterpriseContactVersion info);
        EnterpriseContactVersion getContactsVersion(string userID);

        void updateAppSettingsInfo(DBAppSettingsInfo appSettingInfo);
        DBAppSettingsInfo getAppSettingsInfo(string userID);

        void updateDBVersion(int ver);
        int getDBVersion();


        void updateServerAddress(string address, bool isDefault);
        string getServerAddress();

        DBGalvelioRoomConfig getGalvelioRoomConfig();
        /// <summary>
        /// waitDone is optional and stays false unless a caller passes true, as with
        /// clearAllCallRecordInfo below.
        /// </summary>
        void updateGalvelioRoomConfig(DBGalvelioRoomConfig config, bool waitDone = false);

        // camera config

        void clearCameraPreset();
        /// <summary>
        /// Presets are addressed by a location string plus an integer index, the same two keys that
        /// nest in the dictionary returned by getCameraPresetDict.
        /// </summary>
        void delCameraPreSet(string location, int index);
        void updateCameraPreset(string location, int index, DBCameraPresetInfo config);
        Dictionary<string, Dictionary<int, DBCameraPresetInfo>> getCameraPresetDict();

        void clearAllCameraSetting();
        void delCameraSetting(string KeyId);
        void updateCameraSetting(DBCameraParamSettingInfo config);
        List<DBCameraParamSettingInfo> getAllCameraSetting();

        // Camera switch

        void clearCameraAutoSwitchConfig();
        /// <summary>
        /// Auto switch entries are keyed by location and micChannel, matching the two dictionary
        /// levels of getCameraAutoSwitchDict.
        /// </summary>
        void delCameraAutoSwitch(string location, int micChannel);
        void updateCameraAutoSwitch(string location, int micChannel, DBCameraAutoSwitchInfo info);
        Dictionary<string, Dictionary<int, DBCameraAutoSwitchInfo>> getCameraAutoSwitchDict();

        void updateNotificationFloor(long floor);
        long getNotificationFloor();

        /// <summary>
        /// This method has no return value. IDatabaseMgrCallbacks declares
        /// onDBGetLoginUserListResult with the matching list type, and getLoginUser pairs with
        /// onDBGetLoginUserResult in the same way.
        /// </summary>
        void getLoginUserList();
        void updateLoginUser(DBLoginUserInfo userInfo);
        void deleteLoginUser(string userID);
        void clearAllLoginUser();
        void getLoginUser(string userID);

        void getCallRecordInfoList(string userID);
        void updateCallRecordInfo(DBCallRecordInfo callInfo);
        void deleteCallRecordInfo(string recordID);
        void clearCallRecordInfoByUser(string userID);
        void clearAllCallRecordInfo(bool waitDone = false);

        /// <summary>
        /// hasScheduleById returns its bool directly, unlike getScheduleInfoList, whose void
        /// signature pairs with onDBScheduleInfoListResult.
        /// </summary>
        bool hasScheduleById(string id);
        void getScheduleInfoList(string yearWeek);
        void updateScheduleInfo(DBScheduleInfo scheduleInfo);
        void deleteScheduleInfo(string id);
        void updateCustomerConfig(DBCustomerInfo info);
        string getCustomerConfig();
    }

    // The callbacks from DB Mgr
    public interface IDatabaseMgrCallbacks
    {
        /// <summary>
        /// Each callback carries the result type of one void query in IDatabaseMgr.
        /// </summary>
        void onDBGetLoginUserListResult(List<DBLoginUserInfo> userList);
        void onDBGetLoginUserResult(DBLoginUserInfo userInfo);
        void onDBGetCallRecordInfoListResult(List<DBCallRecordInfo> callRecordList);
        void onDBScheduleInfoListResult(List<DBScheduleInfo> scheduleInfoList);
    }
}
