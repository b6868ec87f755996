/*
 * Runs a background loop that captures changed screen tiles with its own CaptureManger, posts them
 * over HTTP and paces itself from measured bitrates. start builds the upload URL and launches a
 * single worker thread. shutdown clears the running flag and joins that thread.
 * setSeleteScreenRect passes the capture region to the worker through a lock. Each loop captures,
 * posts and closes the streams, updates two smoothed bitrates, logs statistics about once a minute
 * and sleeps for the time nextDuration returns.
 */
using log4net;
using VellaLix.Utils.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using VellaLix.Module.ContentMgr;

namespace VellaLix.Module.CTX
{
    public class ContentSender
    {
        private static ILog log = LogManager.GetLogger(typeof(ContentSender).Name);

        /// <summary>
        /// Base loop period in milliseconds; calBitrate also uses it to turn bytes per millisecond
        /// into bytes per second.
        /// </summary>
        private const long DUARTION = 1000;
        private const long MAX_BITRATE = 262144L;
        private const string URL_FORMAT = "{0}/content_server/v1/putcontent?res_id={1}&platform=win";
        private const string PATH_QUERY_FORMAT = "/content_server/v1/putcontent?res_id={0}&platform=win";
        private Thread workerThread;
        private CaptureManger captureMgr;
        private volatile bool running;
        private const long WARNNING_DELAY = 10000; // 10000ms
        private IContentSenderCabllbacks mCallbacks;

        private System.Drawing.Rectangle mSelScreenRect = new System.Drawing.Rectangle();
        private readonly object mSelScreenRectLock = new object();

        public ContentSender(IContentSenderCabllbacks callbacks)
        {
            captureMgr = new CaptureManger();
            running = false;
            mCallbacks = callbacks;
        }

        /// <summary>
        /// Ignored while a worker is running, so a new URL, key or user takes effect only after
        /// shutdown.
        /// </summary>
        public void start(string url, string resourceId, string key, string userId)
        {
            string completeUrl = string.Format(URL_FORMAT, url, resourceId, userId);
            string pathAndQuery = string.Format(PATH_QUERY_FORMAT, resourceId, userId);

            // userId must not be null, since its Length is read; an empty one leaves out the
            // user_id parameter.
            if (userId.Length != 0)
            {
                completeUrl += "&user_id=" + userId;
                pathAndQuery += "&user_id=" + userId;
            }

            if (!running)
            {
                running = true;
                workerThread = new System.Threading.Thread(() =>
                {
                    run(completeUrl, pathAndQuery, key);
                });
                workerThread.Start();
            }
        }

        /// <summary>
        /// Blocks until the worker ends its current loop, which can include a post given a 10000 ms
        /// timeout plus a sleep of up to DUARTION.
        /// </summary>
        public void shutdown()
        {
            running = false;
            if (workerThread != null)
            {
                workerThread.Join();
                workerThread = null;
            }
        }

        /// <summary>
        /// Read by the worker on its next loop under the same lock, so it never sees half of an
        /// update; a Rectangle is a struct, so the worker gets a copy of it.
        /// </summary>
        public void setSeleteScreenRect(System.Drawing.Rectangle rect)
        {
            lock (mSelScreenRectLock)
            {
                mSelScreenRect = rect;
            }
        }

        private void run(string url, string pathAndQuery, string key)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Per-minute counters: bytes and count of successful posts (send, sent) and of failed
            // ones (nsend, nsent). average smooths bytes per second over whole loops, including
            // empty ones, and rawbw does so over successful posts only.
            long send = 0;
            long nsend = 0;
            long sent = 0;
            long nsent = 0;
            long cap = 0;

            long capLast = sw.ElapsedMilliseconds;
            long average = 0;

            //realbandwidth
            long rawbw = 0;
            long lastStatistic = sw.ElapsedMilliseconds;
            long emptyFrames = 0;

            while (running)
            {
                try
                {
                    long loopStart = sw.ElapsedMilliseconds;
                    System.Drawing.Rectangle selScreenRect;
                    lock (mSelScreenRectLock)
                    {
                        selScreenRect = this.mSelScreenRect;
                    }
                    var files = captureMgr.CaptureScreen(selScreenRect);

                    cap = 0;
                    if (files != null)
                    {
                        foreach (KeyValuePair<string, MemoryStream> entry in files)
                        {
                            cap += entry.Value.Length;
                        }

                        long sendStart = sw.ElapsedMilliseconds;

                        bool ok = HttpConnector.HttpPostData(url, pathAndQuery, 10000, files, key);
                        long sendEnd = sw.ElapsedMilliseconds;

                        if (ok)
                        {
                            ++sent;
                            send += cap;

                            rawbw = calBitrate(rawbw, cap, sendEnd, sendStart);
                        }
                        else
                        {
                            log.Warn("fail to send content");
                            // This frame's tiles are already stored as baselines, so without reset
                            // they would not be sent again; reset makes the next capture resend
                            // the whole grid.
                            captureMgr.reset();
                            ++nsent;
                            nsend += cap;
                        }

                        long cost = sendEnd - sendStart;
                        // A post taking over 10 s is logged and reported to the constructor's
                        // callbacks; the loop carries on either way.
                        if (cost > WARNNING_DELAY)
                        {
                            log.Warn("content send large delay " + cost);
                            mCallbacks.onContentSendLargeDelayDetected(cost);
                        }

                        // The worker owns the returned streams and closes them whether or not the
                        // post succeeded.
                        foreach (KeyValuePair<string, MemoryStream> entry in files)
                        {
                            entry.Value.Close();
                        }
                        files.Clear();
                    }
                    else
                    {
                        ++emptyFrames;
                    }

                    if (!running)
                    {
                        break;
                    }

                    long t = sw.ElapsedMilliseconds;
                    // The span since capLast is the whole previous loop including its sleep; e.g.
                    // 40000 bytes over 500 ms is 80000 B/s, blended one part in ten into the
                    // previous average.
                    average = calBitrate(average, cap, t, capLast);
                    capLast = t;

                    if (t - lastStatistic > 60000)
                    {
                        long dt = t - lastStatistic;
                        lastStatistic = t;

                        // These two are bits per second (bytes × 8000 / ms), unlike rawbw and
                        // average, which are bytes per second; e.g. 3000000 bytes over 60000 ms
                        // gives 400000.
                        long captureBitrate = (send + nsend) * 8000 / dt;
                        long sendBitrate = send * 8000 / dt;

                        log.Info("statistic send out count " + sent + " empty frame count " + emptyFrames + " send count size " + send + " fail count " + nsent + " fail size " + nsend);
                        log.Info("statistic capture bitrate " + captureBitrate + " send bitrate " + sendBitrate);
                        log.Info("statistic realBandWidth " + rawbw + " averageBitrate " + average);
                        sent = 0;
                        send = 0;
                        nsent = 0;
                        nsend = 0;
                        emptyFrames = 0;
                    }

                    int forwait = nextDuration(loopStart, t, average, rawbw);
                    if (forwait > 0)
                    {
                        try
                        {
                            Thread.Sleep(forwait);
                        }
                        catch (ThreadInterruptedException)
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn("content send failed " + e.Message);
                }
            }
            sw.Stop();
        }

        /// <summary>
        /// Exponential smoothing: current = size × 1000 / duration, and result = (9 × previous +
        /// current) / 10. For example, previous 100000 and 50000 bytes in 250 ms give current
        /// 200000 and result 110000. A duration of zero or less returns -1.
        /// </summary>
        private long calBitrate(long preBitrate, long size, long now, long startTime)
        {
            long duration = now - startTime;
            if (duration > 0)
            {
                long currentBitrate = size * DUARTION / duration;
                return (preBitrate * 9 + currentBitrate) / 10;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Picks a loop period sd and returns what is left of it after this loop's own work. From
        /// the smoothed bitrate, a value above 0 and below 131072 B/s gives 333 ms. A value below
        /// 174762 gives 500 ms, and this includes zero or -1. Anything higher gives 1000 ms.
        /// </summary>
        private int nextDuration(long before, long after, long bitrate, long realBandWidth)
        {
            long sd = DUARTION;
            if (bitrate > 0 && bitrate < 128 * 1024)
            {
                sd = DUARTION / 3;
            }
            else if (bitrate < 128 * 1024 * 4 / 3)
            {
                sd = DUARTION / 2;
            }

            // 与 bitrate 相关
            if (realBandWidth > 0 && realBandWidth < 64 * 1024)
            {
                sd = DUARTION;
            }
            else if (realBandWidth < 128 * 1024 && sd < DUARTION / 2)
            {
                sd = DUARTION / 2;
            }

            // E.g. sd 333 and a loop of 120 ms sleeps 213 ms; a loop longer than sd does not
            // sleep.
            long t = after - before;
            if (t <= 0)
            {
                t = 0;
            }

            if (t > sd)
            {
                t = 0;
            }
            else
            {
                t = sd - t;
            }
            if (t > sd)
            {
                t = sd;
            }
            return (int)t;
        }
    }
}
