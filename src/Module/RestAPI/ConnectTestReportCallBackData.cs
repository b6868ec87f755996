/*
 * Bundles a ConnectTestResultReport with an integer retry count; no defaults.
 */
namespace VellaLix.Module.RestAPI
{
 public   class ConnectTestReportCallBackData
    {
        public ConnectTestResultReport reportResult;
        public  int retry;
    }
}
