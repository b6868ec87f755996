/*
 * Drives LogUploader end to end against the shared StubServer. Each test writes files under its
 * own temp folder and gives the uploader the log server address reported by a signed-in RestAPI.
 * It then checks two things separately: the result callback, captured by LogRecorder, and the
 * matching upload record on the server, found by polling. Result reports arrive on the uploader's
 * own thread, so tests take them from a blocking collection with a timeout. Tests that depend on
 * order on that thread reset the Gate to hold the thread inside a result report.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using Xunit;

namespace VellaLix.Tests
{
    /// <summary>Log, crash-dump and audio uploads to the log server, against the backend stand-in.</summary>
    [Collection("stub server")]
    public class LogUploaderTests : IDisposable
    {
        private readonly StubServer mServer;
        /// <summary>
        /// A new GUID per test instance keeps each test's logs and zips apart from those of other
        /// runs on the same machine.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "vlx-log-" + Guid.NewGuid().ToString("N"));
        private readonly LogRecorder mRec = new LogRecorder();
        private readonly RestAPI mRest;
        private readonly LogUploader mLog;

        /// <summary>
        /// Extends RestRecorder so that one object serves as both the RestAPI callbacks needed for
        /// sign-in and the uploader callbacks.
        /// </summary>
        private class LogRecorder : RestRecorder, ILogUploaderCallbacks
        {
            /// <summary>
            /// Each report is stored as {type, result, errorCode}, so a test can compare it with an
            /// object array in a single Assert.Equal.
            /// </summary>
            public readonly BlockingCollection<object[]> Results = new BlockingCollection<object[]>();
            /// <summary>
            /// Kept in arrival order; the audio test checks the values never decrease and end at
            /// 100.
            /// </summary>
            public readonly ConcurrentQueue<int> Progress = new ConcurrentQueue<int>();
            /// <summary>While reset, a result report holds the log thread until it is set.</summary>
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);

            public void onLogUploadResult(LogType type, bool result, int errorCode)
            {
                // Gate starts set, so this normally passes straight through; it blocks only after
                // a test calls Reset.
                Gate.Wait();
                Results.Add(new object[] { type, result, errorCode });
            }

            public void onLogUploadProgress(LogType type, int progress) => Progress.Enqueue(progress);
        }

        /// <summary>
        /// The constructor receives the shared server from xUnit and signs in under a unique
        /// account name, so tests on the same server don't share state. The log subfolder is
        /// created first because every test writes into it.
        /// </summary>
        public LogUploaderTests(StubServer server)
        {
            mServer = server;
            Directory.CreateDirectory(Path.Combine(mDir, "log"));
            string user = StubServer.Unique("logs");
            server.CreateAccount(user, "pw");
            mRest = mRec.NewRestAPI(server);
            mRec.SignIn(mRest, user, "pw");
            // The uploader is built on the signed-in RestAPI, with the recorder as callbacks and
            // the temp folder as root; it gets no log server here, tests supply one later through
            // updateLogServer.
            mLog = new LogUploader(mRest, mRec, mDir, WinDeviceType.APPSDK);
        }

        public void Dispose()
        {
            // The uploader is shut down before its folder is removed.
            mLog.shutdown();
            Directory.Delete(mDir, true);
        }

        /// <summary>
        /// Path of a file inside the log subfolder, which is the folder the uploader zips.
        /// </summary>
        private string log(string name) => Path.Combine(mDir, "log", name);

        private object[] result()
        {
            // Takes the next result report, waiting up to 15 seconds, and fails with a message if
            // none comes.
            Assert.True(mRec.Results.TryTake(out object[] r, 15000), "no onLogUploadResult");
            return r;
        }

        /// <summary>
        /// Polls the server's upload list up to 100 times with 100 ms pauses, about 10 seconds in
        /// all. SingleOrDefault throws if two uploads match, so each predicate must pick out a
        /// unique comment or entry name.
        /// </summary>
        private JObject upload(Func<JObject, bool> pred)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                JObject up = mServer.Uploads().Cast<JObject>().SingleOrDefault(pred);
                if (up != null)
                {
                    return up;
                }
            }
            throw new TimeoutException("no upload");
        }

        /// <summary>
        /// Sorted so the comparison doesn't depend on the order of entries inside the zip.
        /// </summary>
        private static string[] entries(JObject up) => up["entries"].Select(e => (string)e).OrderBy(e => e).ToArray();

        /// <summary>
        /// Expected comment: "WinPC_", the kind, the software version and the text joined by
        /// underscores; kind "feedback" with text "t" gives WinPC_feedback_&lt;version&gt;_t.
        /// </summary>
        private static string comments(string kind, string text) => "WinPC_" + kind + "_" + VersionUtil.getSoftwareVersion() + "_" + text;

        [Fact]
        public void UploadLogSendsTheLogFolderAsZipAndReportsSuccess()
        {
            File.WriteAllText(log("app.log"), "one");
            File.WriteAllText(log("app.log.1"), "two");
            mLog.updateLogServer(mRest.getLogServer());
            // Spaces, an ampersand and a hash are included so the exact-match predicate below also
            // checks that the text reaches the server unchanged.
            string text = StubServer.Unique("note") + " echo & noise #2";
            mLog.uploadLog(text, false);

            Assert.Equal(new object[] { LogType.LOG_TYPE_APP, true, 200 }, result());
            JObject up = upload(u => (string)u["comments"] == comments("feedback", text));
            Assert.Equal(new[] { "app.log", "app.log.1" }, entries(up));
            // full_log is the staging folder the leftover-zip test fills by hand; after this
            // upload it must not remain.
            Assert.False(Directory.Exists(Path.Combine(mDir, "full_log")));
        }

        [Fact]
        public void NewCrashDumpIsUploadedWhenTheLogServerArrivesAndMarked()
        {
            string name = StubServer.Unique("crash");
            File.WriteAllText(log(name + ".dmp"), "dump");
            Directory.CreateDirectory(log("engine"));
            File.WriteAllText(log("engine/" + name + "b.dmp"), "dump");
            mLog.updateLogServer(mRest.getLogServer());

            Assert.Equal(new object[] { LogType.LOG_TYPE_APP_CRASH, true, 200 }, result());
            JObject up = upload(u => u["entries"].Any(e => (string)e == name + ".dmp"));
            Assert.Equal(comments("crash", "Crashed auto upload"), (string)up["comments"]);
            // The entry keeps its subfolder prefix, so the zip preserves the layout relative to
            // the log folder.
            Assert.Contains("engine/" + name + "b.dmp", entries(up));
            Assert.True(File.Exists(log(name + "_upload.dmp")));
            Assert.False(File.Exists(log(name + ".dmp")));
            Assert.True(File.Exists(log("engine/" + name + "b_upload.dmp")));
        }

        [Fact]
        public void AudioEnhancementFolderIsZippedSentWithProgressAndDeleted()
        {
            string ae = Path.Combine(mDir, "ae");
            Directory.CreateDirectory(ae);
            // 300000 seeded random bytes barely compress, so the zip stays large enough for the
            // test to expect more than one progress report.
            byte[] pcm = new byte[300000];
            new Random(1).NextBytes(pcm);
            File.WriteAllBytes(Path.Combine(ae, "mic.pcm"), pcm);
            File.WriteAllText(Path.Combine(ae, "info.txt"), "48k");
            mLog.updateLogServer(mRest.getLogServer());
            string text = StubServer.Unique("ae") + " echo & noise #2";
            mLog.uploadAudioEnhancement(ae, text);

            Assert.Equal(new object[] { LogType.LOG_TYPE_AE_ORI_STREAM, true, 200 }, result());
            // Read only after the result arrives, so every progress report is expected before the
            // result report.
            int[] progress = mRec.Progress.ToArray();
            Assert.True(progress.Length > 1);
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(100, progress.Last());
            JObject up = upload(u => (string)u["comments"] == comments("feedback", text));
            Assert.Equal(new[] { "info.txt", "mic.pcm" }, entries(up));
            // The folder is removed after the result is reported, so the test polls for up to
            // about 10 seconds.
            for (int i = 0; i < 100 && Directory.Exists(ae); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(Directory.Exists(ae));
        }

        [Fact]
        public void ZipLeftFromAnEarlierRunIsSentOnTheLogThread()
        {
            string name = StubServer.Unique("left") + ".log";
            File.WriteAllText(log(name), "old");
            Directory.CreateDirectory(Path.Combine(mDir, "full_log"));
            // Zips the log folder without subfolders into full_log/galvelio_desk.zip, as if a
            // previous run had left it there.
            new FastZip().CreateZip(Path.Combine(mDir, "full_log", "galvelio_desk.zip"), Path.Combine(mDir, "log"), false, null);
            // From now on the next result report blocks the log thread until Set.
            mRec.Gate.Reset();
            // The log thread is held in this failure report while the server arrives.
            mLog.uploadAudioEnhancement(Path.Combine(mDir, "missing"), "x");
            mLog.updateLogServer(mRest.getLogServer());
            // While the thread is held, the leftover zip must not appear on the server within a
            // second; this shows it is sent by a job queued on that thread.
            Thread.Sleep(1000);
            Assert.DoesNotContain(mServer.Uploads(), u => u["entries"].Any(e => (string)e == name));

            // Releasing the gate lets the held failure report finish; the queued leftover upload
            // then runs.
            mRec.Gate.Set();
            Assert.Equal(new[] { name }, entries(upload(u => u["entries"].Any(e => (string)e == name))));
        }

        [Fact]
        public void PushTriggeredUploadReachesTheServerWithoutResult()
        {
            File.WriteAllText(log("app.log"), "one");
            mLog.updateLogServer(mRest.getLogServer());
            string text = StubServer.Unique("push");
            mLog.uploadLog(text, true);

            Assert.Equal(new[] { "app.log" }, entries(upload(u => (string)u["comments"] == comments("feedback", text))));
            // Waits up to about 10 seconds for the staging folder to go, so the job has ended
            // before the check that no result was reported.
            for (int i = 0; i < 100 && Directory.Exists(Path.Combine(mDir, "full_log")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(mRec.Results.TryTake(out _, 1000));
        }

        [Fact]
        public void UploadBeforeAnyLogServerSendsNothingAndALaterOneWorks()
        {
            File.WriteAllText(log("app.log"), "one");
            string early = StubServer.Unique("early");
            mLog.uploadLog(early, false);
            // Queued behind it on the same thread; its failure report shows the early upload ran.
            mLog.uploadAudioEnhancement(Path.Combine(mDir, "missing"), "x");
            // A missing folder fails with type AE_ORI_STREAM, false and error code -1.
            Assert.Equal(new object[] { LogType.LOG_TYPE_AE_ORI_STREAM, false, -1 }, result());

            mLog.updateLogServer(mRest.getLogServer());
            string late = StubServer.Unique("late");
            mLog.uploadLog(late, false);
            Assert.Equal(new object[] { LogType.LOG_TYPE_APP, true, 200 }, result());
            upload(u => (string)u["comments"] == comments("feedback", late));
            // Even after a server became known, the early request never reached it.
            Assert.DoesNotContain(mServer.Uploads(), u => ((string)u["comments"]).EndsWith(early));
        }
    }
}
