/*
 * Runs a worker thread, started by the sharing-state callback, that polls once a second. Each pass
 * downloads metadata.txt and decodes its content field as a second JSON document. When the
 * sequence number differs from the last frame shown, the worker downloads JPEG tiles and copies
 * them into one BGRA byte buffer kept between frames. It then wraps that buffer as a frozen
 * BitmapSource and passes it to onContentFrameReady. The buffer, last sequence and last metadata
 * live only inside run, and mRunning is the only state shared with the caller's thread.
 */
using log4net;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VellaLix.Module.CTX;
using VellaLix.Utils;
using VellaLix.Utils.Common;
using VellaLix.Utils.http;

namespace VellaLix.Module.ContentRecv
{
    /// <summary>
    /// The receiving side of content sharing: while content is shared it polls the content server
    /// for the newest frame (metadata.txt and the changed {cellId}.jpg tiles, as ContentSender puts
    /// them), pastes the tiles into the full picture and hands each new frame to the callbacks.
    /// </summary>
    public class ContentReceiver
    {
        private static ILog mLogger = LogManager.GetLogger(typeof(ContentReceiver).Name);
        /// <summary>
        /// Milliseconds slept after every attempt, whether it drew a frame, found nothing new or
        /// failed.
        /// </summary>
        private const int POLL_INTERVAL = 1000;
        /// <summary>
        /// Tiles form a GRID_SIZE by GRID_SIZE grid, so a full refresh downloads 16 files, 0.jpg to
        /// 15.jpg.
        /// </summary>
        private const int GRID_SIZE = 4;
        /// <summary>
        /// {0} is the REST base url from the sharing state, {1} the content resource id and {2} the
        /// file requested.
        /// </summary>
        private const string URL_FORMAT = "{0}/content_server/v1/getcontent?res_id={1}&platform=win&file={2}";
        private RestAPI.RestAPI mRestAPI;
        private IContentReceiverCallbacks mCallbacks;
        private Thread mWorkerThread;
        /// <summary>
        /// Written by the caller's thread and read by the worker on every loop pass, hence
        /// volatile.
        /// </summary>
        private volatile bool mRunning;

        public ContentReceiver(RestAPI.RestAPI restAPI, IContentReceiverCallbacks callbacks)
        {
            mRestAPI = restAPI;
            mCallbacks = callbacks;
        }

        /// <summary>
        /// Shared content starts the polling once; any other state stops it.
        /// </summary>
        public void onPictureSharingStateChanged(WinXYSDK.ContentStateInfoManaged info)
        {
            if (info == null)
            {
                return;
            }
            if (WinXYSDK.ContentStateManaged.CONTENT_SHARED == info.contentState)
            {
                // A second CONTENT_SHARED while polling keeps the running thread and its url; it
                // does not restart with the new values.
                if (!mRunning)
                {
                    mRunning = true;
                    string url = info.restUrl;
                    string resourceId = info.contentResourceId;
                    mWorkerThread = new Thread(() => run(url, resourceId));
                    mWorkerThread.Start();
                }
            }
            else
            {
                shutdown();
            }
        }

        public void shutdown()
        {
            mRunning = false;
            if (mWorkerThread != null)
            {
                // Join blocks the caller until the worker sees mRunning false. That can take the
                // rest of a one-second sleep plus any fetch in progress, and each fetch is allowed
                // 10 seconds.
                mWorkerThread.Join();
                mWorkerThread = null;
            }
        }

        private void run(string url, string resourceId)
        {
            long lastSeq = -1;
            byte[] frame = null;
            ContentMetadata last = null;
            while (mRunning)
            {
                try
                {
                    Metadata metadata = (Metadata)JsonUtil.toObject(fetchText(url, resourceId, "metadata.txt"), typeof(Metadata));
                    ContentMetadata content = metadata == null ? null : (ContentMetadata)JsonUtil.toObject(metadata.content, typeof(ContentMetadata));
                    // An unchanged seq means nothing new; missing or unparsable content is skipped
                    // the same way.
                    if (content != null && content.seq != lastSeq)
                    {
                        // The buffer is reused while the size stays the same; a new size gets a
                        // fresh zeroed buffer of width*height*4 bytes, e.g. 8,294,400 for
                        // 1920x1080.
                        if (last == null || last.width != content.width || last.height != content.height)
                        {
                            frame = new byte[content.width * content.height * 4];
                        }
                        // Example: lastSeq 7 with seq 8 takes the slice list only, while seq 10
                        // fetches all 16 tiles. With lastSeq still -1, a first seq of 0 counts as
                        // consecutive and takes the slice list.
                        if (content.seq != lastSeq + 1)
                        {
                            // A skipped frame or the first one read: its slice list misses tiles
                            // that changed earlier, so every tile of the grid is fetched.
                            for (int cellId = 0; cellId < GRID_SIZE * GRID_SIZE; cellId++)
                            {
                                pasteSlice(frame, content, cellId, fetch(url, resourceId, string.Format("{0}.jpg", cellId)));
                            }
                        }
                        else
                        {
                            foreach (ContentMetadata.SliceInfo slice in content.slices)
                            {
                                // A tile that fails to download arrives as null, and the
                                // MemoryStream constructor in pasteSlice throws on null. The frame
                                // is then abandoned in the catch below with lastSeq unchanged, so
                                // it is tried again on the next poll.
                                pasteSlice(frame, content, slice.cellId, fetch(url, resourceId, slice.fileName));
                            }
                        }
                        // Stride is width*4 because Bgra32 uses four bytes per pixel.
                        BitmapSource bs = BitmapSource.Create(content.width, content.height, 96, 96, PixelFormats.Bgra32, null, frame, content.width * 4);
                        // Freezing lets the bitmap, built on the worker, be used from the UI
                        // thread.
                        bs.Freeze();
                        mCallbacks.onContentFrameReady(bs);
                        lastSeq = content.seq;
                        last = content;
                    }
                }
                catch (Exception e)
                {
                    // Any failure, whether HTTP, JSON, decoding or the callback, is logged and the
                    // loop keeps polling.
                    mLogger.Warn("content receive failed " + e.Message);
                }
                Thread.Sleep(POLL_INTERVAL);
            }
        }

        private byte[] fetch(string url, string resourceId, string fileName)
        {
            Uri uri = ResourceHelper.CreateUri(string.Format(URL_FORMAT, url, resourceId, fileName));
            HttpResponse resp = uri == null ? null : HttpConnector.sendExecute(new HttpGet(uri), 10, null);
            // Null for a bad url, no reply or a non-success status; callers do not tell these
            // apart.
            return resp != null && resp.isSuccess() ? resp.Data : null;
        }

        private string fetchText(string url, string resourceId, string fileName)
        {
            byte[] data = fetch(url, resourceId, fileName);
            return data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Cell ids count the 4x4 grid in row order, as CaptureManger numbers them.
        /// </summary>
        private void pasteSlice(byte[] frame, ContentMetadata content, int cellId, byte[] jpeg)
        {
            BitmapSource tile = new FormatConvertedBitmap(BitmapDecoder.Create(new MemoryStream(jpeg), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0], PixelFormats.Bgra32, null, 0);
            // Cell to pixel origin, e.g. with sliceWidth 480 and sliceHeight 270, cell 6 is column
            // 2, row 1, so x is 960 and y is 270.
            int x = cellId % GRID_SIZE * content.sliceWidth;
            int y = cellId / GRID_SIZE * content.sliceHeight;
            // Edge tiles are clipped to the frame: with width 1000 and sliceWidth 256, cell 3 sits
            // at x 768, so only 232 of its columns are copied.
            int w = Math.Min(tile.PixelWidth, content.width - x);
            int h = Math.Min(tile.PixelHeight, content.height - y);
            byte[] pixels = new byte[w * h * 4];
            tile.CopyPixels(new Int32Rect(0, 0, w, h), pixels, w * 4, 0);
            for (int row = 0; row < h; row++)
            {
                // Each tile row is copied to its own offset in the frame, whose rows lie width*4
                // bytes apart.
                Buffer.BlockCopy(pixels, row * w * 4, frame, ((y + row) * content.width + x) * 4, w * 4);
            }
        }
    }
}
