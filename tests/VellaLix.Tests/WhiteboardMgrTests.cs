/*
 * Drives WhiteboardMgr against the shared stub server's whiteboard endpoint. Each test signs in a
 * fresh account, opens one or two clients on a board named by a new GUID, and checks both the
 * stub's record of the board (message types, pages, lines, client count) and the callbacks each
 * client got. Every client runs its manager on its own Dispatcher thread. Callbacks write under a
 * lock on Events, and WaitFor polls under that same lock. Start must run before drawing or
 * clearing, because it waits for the opened callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service.Types;
using WinXYSDK;
using Xunit;

namespace VellaLix.Tests
{
    [Collection("stub server")]
    public class WhiteboardMgrTests
    {
        private readonly StubServer mServer;
        private readonly RestAPI mRest;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own board and sees no
        /// lines or clients from other tests.
        /// </summary>
        private readonly string mBoard = Guid.NewGuid().ToString("N");

        /// <summary>Signs a new account in against the stand-in as a PC client, whose uid on the board is "{id}@DESK".</summary>
        public WhiteboardMgrTests(StubServer server)
        {
            mServer = server;
            string account = StubServer.Unique("wb");
            server.CreateAccount(account, "pw");
            var rec = new RestRecorder();
            mRest = rec.NewRestAPI(server, WinDeviceType.PC_CLIENT);
            rec.SignIn(mRest, account, "pw");
        }

        /// <summary>
        /// WhiteboardMgr built as GalvelioServiceImpl does, on a thread running a Dispatcher as the WPF
        /// caller's UI thread is, with the callbacks it made.
        /// </summary>
        private class Client : IWhiteboardMgrCallbacks, IDisposable
        {
            /// <summary>
            /// Assigned on the dispatcher thread; ready.Wait in the constructor keeps Client from
            /// returning before it is set.
            /// </summary>
            public WhiteboardMgr Mgr;
            public readonly List<string> Events = new List<string>();
            public readonly List<DrawLineResponseData> Lines = new List<DrawLineResponseData>();
            private Dispatcher mDispatcher;
            private readonly Thread mThread;

            public Client(RestAPI rest)
            {
                var ready = new ManualResetEventSlim();
                mThread = new Thread(() =>
                {
                    Mgr = new WhiteboardMgr(rest, this, WinDeviceType.PC_CLIENT);
                    mDispatcher = Dispatcher.CurrentDispatcher;
                    // Setting ready through a queued operation means the constructor returns only
                    // once the dispatcher is actually processing work, not merely created.
                    mDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ready.Set));
                    // What Dispatcher.Run does; Mono's Run shares one frame among all threads.
                    Dispatcher.PushFrame(new DispatcherFrame());
                }) { IsBackground = true };
                mThread.Start();
                ready.Wait();
            }

            public void Start(string url, bool self)
            {
                // With self true the manager sends message type 0 to the stub, and with false it
                // sends type 6, as the first test checks.
                Mgr.onWhiteboardStateChanged(new WhiteboardStateInfoManaged { data = "{\"action\":\"start\",\"url\":\"" + url + "\"}" }, self);
                // Fails the test if the opened callback with this size has not arrived within
                // about 10 s.
                Assert.True(WaitFor(() => Events.Contains("opened 1280x720")));
            }

            public bool WaitFor(Func<bool> done)
            {
                // At most 100 polls 100 ms apart, about 10 s, then false so the caller's
                // Assert.True fails.
                for (int i = 0; i < 100; i++)
                {
                    // Predicates read Events or Lines, which callbacks fill from another thread,
                    // so they run under the same lock as the writers.
                    lock (Events)
                    {
                        if (done())
                        {
                            return true;
                        }
                    }
                    Thread.Sleep(100);
                }
                return false;
            }

            private void add(string e)
            {
                lock (Events)
                {
                    Events.Add(e);
                }
            }

            /// <summary>
            /// Ignored; the tests watch the connection through the stub's client count instead.
            /// </summary>
            public void onWhiteboardServerConnChanged(WSConnectionStatus status) { }
            public void onWhiteboardOpened(int width, int height) => add("opened " + width + "x" + height);
            public void onWhiteboardClosed() => add("closed");
            public void onWhiteboardAllLinesCleared() => add("cleared");

            public void onWhiteboardLineDrawed(DrawLineResponseData data)
            {
                // Lines shares the Events lock so WaitFor predicates can read it safely.
                lock (Events)
                {
                    Lines.Add(data);
                }
            }

            public void Dispose()
            {
                Mgr.shutdown();
                // InvokeShutdown runs on the dispatcher's own thread and ends the frame pushed in
                // the constructor; Join is capped at 5 s and the thread is a background thread, so
                // a stuck dispatcher cannot hang the run.
                mDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(mDispatcher.InvokeShutdown));
                mThread.Join(5000);
            }
        }

        /// <summary>The board's URL as the engine reports it; WhiteboardMgr appends "&amp;uid=".</summary>
        private string Url => mServer.BaseUrl.Replace("http://", "ws://") + "/whiteboard?board=" + mBoard;

        private JObject Board() => JObject.Parse(mServer.Get("/stub/whiteboard?board=" + mBoard));

        /// <summary>
        /// Message types in arrival order joined by spaces, e.g. "0 3" once a starting client has
        /// opened.
        /// </summary>
        private string Sent() => string.Join(" ", Board()["received"].Select(r => r["m"]["type"]));

        /// <summary>
        /// Pairs the values into points: Pts(1, 2, 3, 4) gives (1,2) and (3,4); an odd last value
        /// is dropped by the integer division.
        /// </summary>
        private static List<Point> Pts(params int[] xy) => Enumerable.Range(0, xy.Length / 2).Select(i => new Point(xy[2 * i], xy[2 * i + 1])).ToList();

        /// <summary>Draws a red line 3 wide through (1,2) (3,4) (5,6) in two parts; waits until the stand-in holds it whole.</summary>
        private void Draw(Client c)
        {
            c.Mgr.startDrawing("#ff0000", 3, Pts(1, 2, 3, 4));
            // true ends the line; the wait looks for a stored line whose last point has width 0,
            // the end mark.
            c.Mgr.continueDrawing(Pts(5, 6), true);
            Assert.True(c.WaitFor(() => Board()["lines"].Any(l => (int?)l["p"].Last["w"] == 0)));
        }

        private static void AssertDrawn(IEnumerable<WhiteboardPoint> p)
        {
            // "3,4,," is a middle point with empty colour and width; only the first point carries
            // them and the last has width 0.
            Assert.Equal("1,2,#ff0000,3 3,4,, 5,6,,0", string.Join(" ", p.Select(x => x.x + "," + x.y + "," + x.c + "," + x.w)));
        }

        [Fact]
        public void OpenSendsStartBySelfOrGetPagesOtherwiseAndStopCloses()
        {
            using (var a = new Client(mRest))
            using (var b = new Client(mRest))
            {
                a.Start(Url, true);
                Assert.True(a.WaitFor(() => Sent() == "0 3"));
                Assert.Equal("wb/0", (string)Board()["pages"][0]["url"]);
                b.Start(Url, false);
                // The joining client adds 6 and then 3, so it asks for pages instead of starting
                // the board.
                Assert.True(b.WaitFor(() => Sent() == "0 3 6 3"));

                b.Mgr.onWhiteboardStateChanged(new WhiteboardStateInfoManaged { data = "{\"action\":\"stop\"}" }, false);
                // Checked without waiting, so the closed callback must already have fired inside
                // onWhiteboardStateChanged.
                Assert.Contains("closed", b.Events);
                // One client remains once b leaves.
                Assert.True(b.WaitFor(() => (int)Board()["clients"] == 1));
            }
        }

        [Fact]
        public void DrawnLineReachesServerAndOtherClient()
        {
            using (var a = new Client(mRest))
            using (var b = new Client(mRest))
            {
                a.Start(Url, true);
                b.Start(Url, false);
                // Past b's 3 s window for replayed lines, so its parts arrive as drawn.
                Thread.Sleep(3500);
                Draw(a);
                // Single: the stub holds the two drawn parts as one merged line.
                JToken line = Board()["lines"].Single();
                Assert.Equal(mRest.loginData.userProfile.id + "@DESK", (string)line["id"]);
                AssertDrawn(line["p"].ToObject<WhiteboardPoint[]>());
                // b gets each part as its own callback; taken together, the points match the drawn
                // line.
                Assert.True(b.WaitFor(() => b.Lines.Count == 2));
                AssertDrawn(b.Lines.SelectMany(l => l.p));
            }
        }

        [Fact]
        public void ClearReachesOtherClients()
        {
            using (var a = new Client(mRest))
            using (var b = new Client(mRest))
            {
                a.Start(Url, true);
                b.Start(Url, false);
                Draw(a);
                a.Mgr.clearAllLines();
                Assert.True(b.WaitFor(() => b.Events.Contains("cleared")));
                Assert.Empty(Board()["lines"]);
                // Only the other clients are told; the client that cleared gets no cleared
                // callback.
                Assert.DoesNotContain("cleared", a.Events);
            }
        }

        [Fact]
        public void JoiningClientGetsExistingLinesWithPartsMerged()
        {
            using (var a = new Client(mRest))
            using (var b = new Client(mRest))
            {
                a.Start(Url, true);
                Draw(a);
                b.Start(Url, false);
                Assert.True(b.WaitFor(() => b.Lines.Count > 0));
                // b joined after the line was drawn, so the replay reaches it as one entry holding
                // both parts.
                AssertDrawn(b.Lines[0].p);
            }
        }
    }
}
