/*
 * Error body carrying a numeric code plus user, developer and extra messages.
 */
using System;

namespace VellaLix.Module.RestAPI
{
    public class RestAPIExecptionResponse
    {
        public String moreInfo;
        public String userMessage;
        public String developerMessage;
        public int errorCode;
    }
}
