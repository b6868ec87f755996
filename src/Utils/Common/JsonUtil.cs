using log4net;
using Newtonsoft.Json;
using System;

namespace VellaLix.Utils.Common
{
    /// <summary>
    /// JSON through Json.NET: public members by their own names, [DataContract] types by their
    /// [DataMember] names. Malformed input gives null.
    /// </summary>
    public static class JsonUtil
    {
        private static ILog mLogger = LogManager.GetLogger(typeof(JsonUtil).Name);

        public static string toJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static object toObject(string json, Type type)
        {
            try
            {
                return JsonConvert.DeserializeObject(json, type);
            }
            catch (Exception ex)
            {
                mLogger.Warn("Unparsable JSON for " + type.Name + ": " + ex.Message);
                return null;
            }
        }
    }
}
