/*
 * Report with sequence and type numbers plus an array of testResult entries, each holding addr,
 * result and reason strings.
 */
using System;

namespace VellaLix.Module.RestAPI
{
    public class ConnectTestResultReport
    {
        public int sequence;
        public int type;
        public testResult[] test;

        public class testResult
        {
            public String addr;
            public String result;
            public String reason;
        }
    }
}
