/*
 * User account data: id, names, phone, picture strings, email with its validate flag, password
 * expiry, and debug, privacy and observer-permission flags. PROFILE_PICTURE_FIELD holds the
 * profilePicture field name as a string constant.
 */
using System;

namespace VellaLix.Module.RestAPI
{
    public class UserProfile
    {
        public const String PROFILE_PICTURE_FIELD = "profilePicture";

        public long id;
        public String displayName;
        public String cellPhone;
        public String profilePicture;
        public String roundPicture;
        //DEBUG for this user
        public bool debug;
        //WebSocket open: presence forbidden/open/behind-firewall
        public bool privacy;
        //拥有观察者会议权限：有观察者会议权限(true)/无观察者会议权限(false)
        public bool hasObserverPermission;

        public String email;
        public bool validate;//email是否已验证(true/false)
        public long passwordExpireTime;
    }
}
