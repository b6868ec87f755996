/*
 * Shared enums plus the callback contract that reports each REST request's outcome with its parsed
 * payload. Enums with explicit values fix their numbers. The others take 0, 1, 2 and so on from
 * declaration order, so reordering or inserting members changes their numeric values.
 */
using System.Collections.Generic;

namespace VellaLix.Module.RestAPI
{
    /// <summary>
    /// Member names carry the HTTP status and, where present, a server sub-code, as in
    /// E_403_4104_PasswordError for status 403 and code 4104. No values are explicit, so NoError is
    /// 0 and adding a member in the middle shifts every later value.
    /// </summary>
    public enum RestAPIResults
    {
        NoError,
        NoResponse,
        E_400_Error,
        E_400_2030_PasswordExpired,
        E_400_2034_ActivationCodeError,
        E_400_2037_BindCodeError,
        E_400_3080_InvalidPassword,
        E_400_3903_NotEnterpriseMeeting,
        E_400_3904_NoStorageSpace,
        E_400_700001_TouchLicenseInvalid,
        E_400_700003_TouchLicenseUsed,
        E_410_VersionTooLow,

        E_401_InvalidConfPassword,

        E_403_UserPasswordError,
        E_403_2018_NotEnterpriseUser,
        E_403_2001_InvalidAccountPsw,
        E_403_2030_PhoneNumberError,
        E_403_2032_AlreadyRegistered,
        E_403_2033_PhoneNumberNull,
        E_403_2034_VertifyCodeError,
        E_403_2035_MaxRequestTimes,
        E_403_2036_NotRegistered,
        E_403_4101_MaxRequestTimes,
        E_403_4103_PswErrorOver5Times,
        E_403_4104_PasswordError,
        E_403_2009_TooManyCountCode,

        E_40X_600001_EmailExist,
        ServerError
    }

    /// <summary>
    /// Values start at 1, so default(RestAPIDeviceType) is 0 and matches no member.
    /// </summary>
    public enum RestAPIDeviceType
    {
        SOFT = 1,
        HARD = 2,
        BROWSER = 3,
        NEMONO = 4,
        DESKTOP = 5
    }

    /// <summary>
    /// Implicit values run from 0: DEVICE_MODIFY_AVTAR is 1, DEVICE_MODIFY_NAME is 2 and
    /// DEVICE_MODIFY_MAX is 3.
    /// </summary>
    public enum DeviceUpdateOp
    {
        DEVICE_REMOVED = 0,
        DEVICE_MODIFY_AVTAR,
        DEVICE_MODIFY_NAME,
        DEVICE_MODIFY_MAX
    }

    public enum ScheduledMeetingMsgType
    {
        Create = 0,
        Update = 1,
        Cancel = 2,
        Reminder = 3,
    }

    /// <summary>
    /// Same four members and numbers as ScheduledMeetingMsgType, here implicit from 0, so a cast by
    /// value between the two keeps Create through Reminder aligned as long as neither enum is
    /// reordered.
    /// </summary>
    public enum ScheduledEventType
    {
        Create,
        Update,
        Cancel,
        Reminder
    }

    public enum CallInfoType
    {
        NORMAL = 0,
        ANONYMOUS = 1,
        INCOMING = 2
    }

    /// <summary>
    /// Most callbacks pair a payload with RestAPIResults. Eight report only a result. Five carry a
    /// payload with no result code: Html5 URLs, server config, user profile, device configs and
    /// custom configs.
    /// </summary>
    public interface IRestAPICallBacks
    {
        void onRestLoginResult(object resp, RestAPIResults result);
        void onRestLogoutResult(RestAPIResults result);
        void onRestLicenseActiveResult(object resp, RestAPIResults result);
        /// <summary>
        /// CallInfoType tells which kind of call the URL info belongs to: NORMAL, ANONYMOUS or
        /// INCOMING.
        /// </summary>
        void onRestCallUrlInfo(CallInfoType type, CallUrlInfoResponse urlInfo, RestAPIResults result);
        void onRestGalvelioNumberChanged(string number, RestAPIResults result);
        void onRestUserDeviceListChanged(List<UserDevice> devices, RestAPIResults result);
        void onRestCloudMeetingListChanged(List<CloudMeetingRoom> rooms, RestAPIResults result);
        void onRestHtml5UrlChanged(Html5Urls h5Urls);
        void onRestServerConfigChanged(ServerConfigResponse serverConfig);
        void onRestUpgradeEvent(VersionResponse version, RestAPIResults result);
        void onRestUserProfileChanged(UserProfile userProfile, bool isEnterprise, UserDevice userDevice);
        void onRestValidatePasswordResult(RestAPIResults result);
        void onRestEnterpriseContactsResult(EntContResponse enterpriseContacts, RestAPIResults result);
        void onRestRecordAuthResult(RecordAuthor recordAuthor, RestAPIResults result);
        void onRestChargeStorageResult(ChargeStorage chargeStorage, RestAPIResults result);
        void onRestLocalTimeError(RestAPIResults result);
        void onRestChangedPasswordResult(string newPass, RestAPIResults result);
        void onRestVerifyVerficationCodeResult(RestAPIResults result);
        void onRestGetVerficationCodeResult(RestAPIResults result);
        void onRestRegisterResult(RestAPIResults result);
        void onRestBindEmailResult(RestAPIResults result);
        void onRestCheckRegisterFormatResult(RestAPIResults result);
        /// <summary>
        /// These two name the result parameter err rather than result, but it has the same
        /// RestAPIResults type.
        /// </summary>
        void onRestSDKUserResponse(SDKUserResponse resp, RestAPIResults err);
        void onRestSDKConferenceResponse(SDKConferenceResponse resp, RestAPIResults err);
        void onRestDeviceConfigResponse(DeviceConfigs configs);
        void onRestCustomConfigResponse(CustomConfigs customCfg);

    }
}
