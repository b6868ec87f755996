/*
 * User part of registration: id, cellPhone, displayName and a debug flag.
 */
using System;

namespace VellaLix.Module.RestAPI
{
    public class RegisterUserProfile
    {
        public int id;
        public string cellPhone = string.Empty;
        public string displayName = string.Empty;
        public Boolean debug;
    }
}
