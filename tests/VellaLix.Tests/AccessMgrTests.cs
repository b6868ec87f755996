/*
 * Drives AccessMgr against the push part of the stub server. Each test signs a fresh account in
 * and connects over the push URI, then checks either what the stub recorded, through its
 * /stub/push/state JSON, or what reached PushRecorder. PushRecorder turns every callback into a
 * named entry in one list, and Next blocks until an entry of that name arrives, so a test can take
 * callbacks in whatever order it likes. Pushes go out through /stub/push/send and link drops
 * through /stub/push/drop, while waitState polls the state until a condition holds. Dispose shuts
 * the manager down after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json.Linq;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service.Types;
using Xunit;

namespace VellaLix.Tests
{
    /// <summary>
    /// Records the push and log callbacks by method name next to the REST ones; Next takes the
    /// oldest unread one of a name.
    /// </summary>
    public class PushRecorder : RestRecorder, IAccessMgrCallbacks, ILogUploaderCallbacks
    {
        /// <summary>
        /// Pairs of callback name and arguments in arrival order. The list is also the monitor that
        /// add pulses and Next waits on.
        /// </summary>
        private readonly List<KeyValuePair<string, object[]>> mCalls = new List<KeyValuePair<string, object[]>>();

        /// <summary>
        /// Removes and returns the oldest entry named name, so earlier entries of other names stay
        /// for later calls. Monitor.Wait releases the lock while it sleeps and wakes on each add.
        /// It is given only the time still left, so the whole wait stays within timeoutMs and then
        /// throws TimeoutException. An entry already present is returned even with timeoutMs 0,
        /// because the search runs before the time check.
        /// </summary>
        public object[] Next(string name, int timeoutMs = 15000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (mCalls)
            {
                int i;
                while ((i = mCalls.FindIndex(c => c.Key == name)) < 0)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(mCalls, left))
                    {
                        throw new TimeoutException("no " + name);
                    }
                }
                object[] args = mCalls[i].Value;
                mCalls.RemoveAt(i);
                return args;
            }
        }

        /// <summary>
        /// Takes the first argument of the next connection-status callback; for example,
        /// NextStatus(7000) waits at most 7 s for it.
        /// </summary>
        public WSConnectionStatus NextStatus(int timeoutMs = 15000) => (WSConnectionStatus)Next(nameof(onAccessServerConnChanged), timeoutMs)[0];

        /// <summary>
        /// CallerMemberName fills name with the calling callback's own method name, which is the
        /// key that Next and nameof(...) look up. Each entry holds exactly two slots, with null
        /// where the callback passes fewer.
        /// </summary>
        private void add(object a = null, object b = null, [CallerMemberName] string name = "")
        {
            lock (mCalls)
            {
                mCalls.Add(new KeyValuePair<string, object[]>(name, new[] { a, b }));
                Monitor.PulseAll(mCalls);
            }
        }

        public void onAccessServerCallMsgReceived(string signalingMsg) => add(signalingMsg);
        public void onAccessServerUserDeviceChanged(DeviceUpdateOp type, UserDevice device) => add(type, device);
        public void onAccessServerConnChanged(WSConnectionStatus status) => add(status);
        public void onAccessServerScheduleMeetingNotify(ScheduleMeetingContent smContent, ScheduledMeetingMsgType type) => add(smContent, type);
        public void onAccessServerScheduleEventNotify(ScheduledEvent smContent, ScheduledEventType type) => add(smContent, type);
        public void onAccessServerDeviceConfigChangedNotify(DeviceConfigs configs) => add(configs);
        public void onAccessServerInviteCallNotify(CallUrlInfoResponse callInfo) => add(callInfo);
        public void onAccessServerRebootNotify() => add();
        public void onAccessServerRecoveryNotify() => add();
        public void onAccessServerUpgradeNotify() => add();
        public void onAccessServerRecordControlNotify(bool isStart) => add(isStart);
        public void onAccessServerContentControlNotify(bool isStart) => add(isStart);
        public void onAccessServerCaptionNotify(CaptionNotify caption) => add(caption);
        public void onAccessServerDeltaTimeNotify(long deltaTime) => add(deltaTime);
        public void onAccessServerHandDownNotify() => add();
        public void onAccessServerValidateMailSuccessed() => add();
        public void onAccessServerExpDateInfoUpdate(string expDate, int effectiveDays) => add(expDate, effectiveDays);
        /// <summary>
        /// Only type and result are kept; errorCode is not recorded.
        /// </summary>
        public void onLogUploadResult(LogType type, bool result, int errorCode) => add(type, result);
        public void onLogUploadProgress(LogType type, int progress) => add(type, progress);
    }

    /// <summary>
    /// Tests of one xUnit collection never run in parallel with each other, which matters because
    /// the first test changes PATH for the whole process.
    /// </summary>
    [Collection("stub server")]
    public class AccessMgrTests : IDisposable
    {
        private readonly StubServer mServer;
        private readonly PushRecorder mRec = new PushRecorder();
        private readonly RestAPI mRest;
        private readonly AccessMgr mAccess;
        /// <summary>
        /// Security key from sign-in; it is part of the push URI and keys every /stub/push request.
        /// </summary>
        private readonly string mKey;

        /// <summary>Signs a new account in against the stand-in and builds AccessMgr as GalvelioServiceImpl does (APPSDK).</summary>
        public AccessMgrTests(StubServer server)
        {
            mServer = server;
            string account = StubServer.Unique("push");
            server.CreateAccount(account, "pw");
            mRest = mRec.NewRestAPI(server);
            mAccess = newAccessMgr(WinDeviceType.APPSDK);
            mKey = mRec.SignIn(mRest, account, "pw").securityKey;
        }

        /// <summary>
        /// Gives the manager a LogUploader writing under the temp folder and a FakeDatabase, with
        /// mRec serving as both the log and the access callbacks.
        /// </summary>
        private AccessMgr newAccessMgr(WinDeviceType type) =>
            new AccessMgr(mRest, new LogUploader(mRest, mRec, Path.GetTempPath(), type), new FakeDatabase(), mRec, type);

        public void Dispose() => mAccess.shutdown();

        private JObject state() => JObject.Parse(mServer.Get("/stub/push/state?key=" + mKey));

        /// <summary>
        /// Polls the stub state every 100 ms until done accepts it. After 101 reads (about 10 s) it
        /// returns the last state anyway, so the caller's assertion shows what the stub actually
        /// holds rather than a timeout.
        /// </summary>
        private JObject waitState(Func<JObject, bool> done)
        {
            for (int i = 0; ; i++)
            {
                JObject s = state();
                if (done(s) || i == 100)
                {
                    return s;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// component picks the push channel: these tests send call signals on 1, command messages
        /// with a subType on 2 and event batches on 3.
        /// </summary>
        private void push(int component, string payload) => mServer.Post("/stub/push/send?key=" + mKey + "&component=" + component, payload);

        /// <summary>
        /// Takes the first status callback after connect and requires it to be an up link from the
        /// local address.
        /// </summary>
        private void connect()
        {
            mAccess.connect(mRest.getPushServerUri());
            WSConnectionStatus up = mRec.NextStatus();
            Assert.True(up.IsConnected);
            Assert.Equal("127.0.0.1", up.LocalIP);
        }

        [Fact]
        public void ConnectRegistersReRegistersAndDisconnects()
        {
            connect();
            // An APPSDK manager registers by itself once connected, and the stub's first
            // registration carries its system and app type.
            JObject reg = (JObject)waitState(s => s["registrations"].Count() == 1)["registrations"].Single();
            Assert.Equal("Windows-SDK", (string)reg["sysType"]);
            Assert.Equal("office", (string)reg["appType"]);

            // A "cmd.exe" on PATH answers "ver" as Windows 10 build 19045 does.
            string bin = Path.Combine(Path.GetTempPath(), "vlx-cmd-" + Guid.NewGuid().ToString("N"));
            // The script starts with #!/bin/sh, is made executable with chmod and is put on PATH
            // with ':' as the separator, so this step expects a Unix-like host.
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "cmd.exe"), "#!/bin/sh\nread line\necho 'Microsoft Windows [Version 10.0.19045.2364]'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "cmd.exe")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                mAccess.register(new RegisterVersionInfo { hwVersion = "HW-2", sysType = "Windows-SDK" });
                // The second registration comes from this explicit register call, and its
                // osVersion of "Windows 10" shows the manager took it from the fake cmd.exe reply.
                JToken again = waitState(s => s["registrations"].Count() == 2)["registrations"][1];
                Assert.Equal(("HW-2", "Windows 10"), ((string)again["hwVersion"], (string)again["osVersion"]));
            }
            finally
            {
                // PATH is restored and the script removed even when the assertion fails, so later
                // tests in the process do not run it.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }

            // A deliberate disconnect reports E_INIT, and the stub's count of open sockets drops
            // to 0.
            mAccess.disconnect();
            WSConnectionStatus down = mRec.NextStatus();
            Assert.False(down.IsConnected);
            Assert.Equal(WSError.E_INIT, down.ErrorCode);
            Assert.Equal(0, (int)waitState(s => (int)s["open"] == 0)["open"]);
        }

        [Fact]
        public void SignallingGoesBothWays()
        {
            connect();
            // Outgoing signalling lands unchanged in the stub's signals list, and signalling
            // pushed on component 1 reaches onAccessServerCallMsgReceived as the same string.
            mAccess.sendSignalMessage("{\"offer\":1}");
            Assert.Equal("{\"offer\":1}", (string)waitState(s => s["signals"].Any())["signals"].Single());
            push(1, "{\"answer\":2}");
            Assert.Equal("{\"answer\":2}", mRec.Next(nameof(IAccessMgrCallbacks.onAccessServerCallMsgReceived))[0]);
        }

        [Fact]
        public void NotificationsReachTheirCallbacksAndTheNewestFloorIsAcked()
        {
            connect();
            // The batch timestamps are 1000, 3000 and 2000, so the newest (3000) is not the last
            // event; the single acked floor must be 3000, the maximum.
            var events = new JArray(
                new JObject { ["type"] = "GALVELIO_CHANGED", ["timestamp"] = 1000, ["content"] = "{\"galvelioId\":77,\"galvelioName\":\"Room A\"}" },
                new JObject { ["type"] = "SCHEDULED_MEETING_CREATED", ["timestamp"] = 3000, ["content"] = "{\"id\":\"501\",\"title\":\"Plan\"}" },
                new JObject { ["type"] = "DEVICE_CONFIG_CHANGED", ["timestamp"] = 2000, ["content"] = "{\"deviceId\":\"77\",\"config\":{\"autoAnswer\":\"1\"}}" });
            push(3, new JObject { ["count"] = 3, ["events"] = events }.ToString());

            // Each event type reaches its own callback: GALVELIO_CHANGED gives a device rename
            // with id 77 parsed from the string content, SCHEDULED_MEETING_CREATED gives a Create
            // meeting notice, and DEVICE_CONFIG_CHANGED gives the nested config. Next finds each
            // callback by name, so the order the manager fires them in is not checked.
            object[] renamed = mRec.Next(nameof(IAccessMgrCallbacks.onAccessServerUserDeviceChanged));
            Assert.Equal(DeviceUpdateOp.DEVICE_MODIFY_NAME, renamed[0]);
            Assert.Equal(77, ((UserDevice)renamed[1]).id);
            Assert.Equal("Room A", ((UserDevice)renamed[1]).displayName);
            object[] meeting = mRec.Next(nameof(IAccessMgrCallbacks.onAccessServerScheduleMeetingNotify));
            Assert.Equal("Plan", ((ScheduleMeetingContent)meeting[0]).title);
            Assert.Equal(ScheduledMeetingMsgType.Create, meeting[1]);
            var config = (DeviceConfigs)mRec.Next(nameof(IAccessMgrCallbacks.onAccessServerDeviceConfigChangedNotify))[0];
            Assert.Equal("1", config.config.autoAnswer);
            Assert.Equal(3000, (long)waitState(s => s["floors"].Any())["floors"].Single());

            // On component 2 the subType picks the command: 35 is a caption built from the JSON
            // string in requestContent, 36 is hand down, and 150 is a time delta delivered as a
            // long (86400).
            push(2, "{\"subType\":35,\"content\":{\"requestId\":\"r1\",\"requestContent\":\"{\\\"action\\\":\\\"show\\\",\\\"content\\\":\\\"Hello\\\",\\\"location\\\":\\\"top\\\",\\\"scroll\\\":1}\"}}");
            push(2, "{\"subType\":36,\"content\":{\"requestId\":\"r2\"}}");
            push(2, "{\"subType\":150,\"content\":{\"requestId\":\"r3\",\"requestContent\":\"{\\\"deltaTime\\\":86400}\"}}");
            Assert.Equal("Hello", ((CaptionNotify)mRec.Next(nameof(IAccessMgrCallbacks.onAccessServerCaptionNotify))[0]).content);
            mRec.Next(nameof(IAccessMgrCallbacks.onAccessServerHandDownNotify));
            Assert.Equal(86400L, mRec.Next(nameof(IAccessMgrCallbacks.onAccessServerDeltaTimeNotify))[0]);
        }

        [Fact]
        public void UnknownKeyClosedWith4003IsNotRetried()
        {
            // A BRUCE client registers nothing on open: an APPSDK register frame sent while the
            // server closes fails and reports a second, E_UNKOWN drop first.
            AccessMgr bruce = newAccessMgr(WinDeviceType.BRUCE);
            try
            {
                // With the key in the push URI replaced by "expired", the manager first reports
                // the socket as open and then reports E_INVALIDATE_SECURITY_KEY.
                bruce.connect(new Uri(mRest.getPushServerUri().ToString().Replace(mKey, "expired")));
                Assert.True(mRec.NextStatus().IsConnected);
                Assert.Equal(WSError.E_INVALIDATE_SECURITY_KEY, mRec.NextStatus().ErrorCode);
                // A retry would come after 5 s at the earliest and open again.
                Assert.Throws<TimeoutException>(() => { while (!mRec.NextStatus(7000).IsConnected) { } });
            }
            finally
            {
                // Shut down in finally, so that a failing assertion does not leave this second
                // manager running during later tests.
                bruce.shutdown();
            }
        }

        [Fact]
        public void DroppedConnectionIsRetried()
        {
            connect();
            // Wait for the first registration, so that the one after the reconnect is the second.
            waitState(s => s["registrations"].Any());
            // The stub cuts the socket, and the manager reports it as an E_UNKOWN drop.
            mServer.Post("/stub/push/drop?key=" + mKey, "");
            WSConnectionStatus down = mRec.NextStatus();
            Assert.False(down.IsConnected);
            Assert.Equal(WSError.E_UNKOWN, down.ErrorCode);
            // Skips any further statuses until an up one arrives, allowing up to 25 s for each.
            while (!mRec.NextStatus(25000).IsConnected)
            {
            }
            // The reconnect opens a second connection and registers again, passing the code of the
            // drop as lastDisconnectCode.
            JObject s2 = waitState(s => s["registrations"].Count() == 2);
            Assert.Equal(2, (int)s2["connections"]);
            Assert.Equal((int)WSError.E_UNKOWN, (int)s2["registrations"][1]["lastDisconnectCode"]);
        }
    }
}
