using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VellaLix.Tests
{
    /// <summary>
    /// Runs the backend stand-in (stubs/server, built by the solution) on a free 127.0.0.1 port for
    /// the tests of one collection, and reads back what it received through its /stub/ paths.
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        private static int mUnique = 0;
        private readonly Process mProcess;
        private readonly string mData = Path.Combine(Path.GetTempPath(), "vellalix-stub-" + Guid.NewGuid().ToString("N"));

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public StubServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string dir = Path.GetDirectoryName(new Uri(typeof(StubServer).Assembly.CodeBase).LocalPath);
            while (!Directory.Exists(Path.Combine(dir, "stubs", "server")))
            {
                dir = Path.GetDirectoryName(dir) ?? throw new DirectoryNotFoundException("stubs/server");
            }
            string dll = Path.Combine(dir, "stubs", "server", "bin", "Debug", "net10.0", "server.dll");
            mProcess = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + BaseUrl) { UseShellExecute = false, CreateNoWindow = true });
            for (int i = 0; ; i++)
            {
                try
                {
                    Get("/stub/sms");
                    return;
                }
                catch (WebException) when (i < 150 && !mProcess.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>A name no other test uses, for accounts and devices on the shared stand-in.</summary>
        public static string Unique(string prefix) => prefix + Interlocked.Increment(ref mUnique) + "x" + Process.GetCurrentProcess().Id;

        /// <summary>A new empty appDataPath for a client built against the stand-in; removed on dispose.</summary>
        public string NewDataFolder() => Directory.CreateDirectory(Path.Combine(mData, Unique("app"))).FullName;

        public string Get(string pathAndQuery)
        {
            using (var client = new WebClient())
            {
                return client.DownloadString(BaseUrl + pathAndQuery);
            }
        }

        public string Post(string pathAndQuery, string body)
        {
            using (var client = new WebClient())
            {
                return client.UploadString(BaseUrl + pathAndQuery, "POST", body);
            }
        }

        /// <summary>Creates an account (POST /stub/accounts) and returns its profile.</summary>
        public JObject CreateAccount(string account, string password, string cellPhone = "", string email = "")
        {
            return JObject.Parse(Post("/stub/accounts", new JObject { ["account"] = account, ["password"] = password, ["cellPhone"] = cellPhone, ["email"] = email }.ToString()));
        }

        /// <summary>Requests received so far whose path starts with pathPrefix: method, path, query{...}, body.</summary>
        public JArray Received(string pathPrefix) => JArray.Parse(Get("/stub/received?path=" + Uri.EscapeDataString(pathPrefix)));

        /// <summary>Waits until at least count requests matching pred under pathPrefix have arrived.</summary>
        public JObject[] WaitReceived(string pathPrefix, int count, Func<JObject, bool> pred = null)
        {
            for (int i = 0; ; i++)
            {
                JObject[] got = Received(pathPrefix).Cast<JObject>().Where(pred ?? (r => true)).ToArray();
                if (got.Length >= count || i == 100)
                {
                    return got;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>Verification codes the stand-in has "sent": phone, action, code.</summary>
        public JArray Sms() => JArray.Parse(Get("/stub/sms"));

        public void SetClockOffset(long offsetMs) => Post("/stub/clock?offsetMs=" + offsetMs, "");

        /// <summary>Debug-log uploads kept so far: comments, size, entries (null when not a zip).</summary>
        public JArray Uploads() => JArray.Parse(Get("/stub/uploads"));

        public void Dispose()
        {
            if (!mProcess.HasExited)
            {
                mProcess.Kill();
                mProcess.WaitForExit(5000);
            }
            mProcess.Dispose();
            if (Directory.Exists(mData))
            {
                Directory.Delete(mData, true);
            }
        }
    }

    [CollectionDefinition("stub server")]
    public class StubServerCollection : ICollectionFixture<StubServer>
    {
    }
}
