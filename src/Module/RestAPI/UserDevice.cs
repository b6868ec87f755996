/*
 * Describes a device bound to a user profile, with its number, display data, security key,
 * expiration, privilege and presence flags. The *_FIELD constants hold the names of several of
 * these fields, and TYPE_APP and TYPE_GALVELIO are the values compared against type.
 */
using System;

namespace VellaLix.Module.RestAPI
{
    public class UserDevice
    {
        public const String PRIVILEGE_FIELD = "privilege";
        public const String USERPROFILEID_FIELD = "userProfileID";
        public const String TYPE_FIELD = "type";
        public const String AVATAR_FIELD = "avatar";
        public const String GALVELIO_NUMBER_FIELD = "galvelioNumber";
        public const int TYPE_APP = 1;
        public const int TYPE_GALVELIO = 2;

        public long id;
        public int type;
        public String galvelioNumber;
        public long userProfileID;
        public String displayName;
        public String avatar;
        public String deviceSN;
        public String securityKey;
        public long expirationTime;
        public int privilege;
        public bool privacy;
        public String presence;
        public bool seenDevice;

        public bool isPublicGalvelio;
    }    
}
