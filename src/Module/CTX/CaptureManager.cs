/*
 * Cuts a screen region into a 4×4 grid of tiles, JPEG-encodes only the tiles whose pixels differ
 * from the last packaged frame, and returns them together with a JSON metadata file. CaptureScreen
 * drives each frame. It rebuilds the grid when the captured size changes, then mergeSlices copies
 * and compares every tile and fills mJpgStreams. Finally constructMetadata and constructFiles turn
 * those streams into a name-to-stream dictionary. Tile buffers, grid size and the sequence number
 * persist between calls with no locking, so one thread at a time should drive an instance. reset
 * forces a full resend, and recover steps back one frame.
 */
using log4net;
using log4net.Config;
using VellaLix.Utils.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media.Imaging;

using VellaLix.Service.Types;

namespace VellaLix.Module.CTX
{
    class CaptureManger
    {
        private static ILog log = LogManager.GetLogger(typeof(CaptureManger).Name);

        private static CaptureManger gCaptureManager = null;
        /// <summary>
        /// Written into each frame's metadata; it advances only when a frame with at least one
        /// changed tile is packaged, and recover moves it back by one.
        /// </summary>
        private long gSeqNumber = 0;
        /// <summary>
        /// reset sets this and lastHeight to -1 so the next captured size cannot match, which makes
        /// CaptureScreen call init and rebuild both tile lists.
        /// </summary>
        private int lastWidth;
        private int lastHeight;
        private int sliceWidth;
        private int sliceHeight;
        private int row;
        private int collum;
        private const int DEFAULT_ROW = 4;
        private const int DEFAULT_COLLUM = 4;
        private const int DEFAULT_JPEG_QUALITY = 50;
        private const string CONTENT_TYPE = "frames";
        private const string DEFALT_METADATA_FILENAME = "metadata.txt";
        /// <summary>
        /// Both lists are indexed by tile id. lastSliceData holds each tile's last packaged bytes,
        /// and a null entry means no baseline, so that tile is sent on the next capture.
        /// currentSliceData holds the scratch buffer each capture copies into.
        /// </summary>
        private List<byte[]> lastSliceData = new List<byte[]>();
        private List<byte[]> currentSliceData = new List<byte[]>();
        private Metadata metadata;
        private Dictionary<int, MemoryStream> mJpgStreams;

        public CaptureManger()
        {
            metadata = new Metadata();
            metadata.type = CONTENT_TYPE;

            mJpgStreams = new Dictionary<int, MemoryStream>();
            reset();
            ScreenCapture.setDpiFactor();
        }

        public void reset()
        {
            log.Info("reset");
            lastWidth = -1;
            lastHeight = -1;
            lastSliceData.Clear();
            currentSliceData.Clear();
        }

        /// <summary>
        /// Ceiling division lets the first three columns and rows cover the region and leaves the
        /// remainder to the last ones. For 1366×768, sliceWidth = (1366+3)/4 = 342 and the last
        /// column is 1366 − 3×342 = 340 wide; sliceHeight is 192 for every row.
        /// </summary>
        private void init(int width, int height)
        {
            log.Info("init [" + width + "x" + height + "]");
            lastWidth = width;
            lastHeight = height;

            sliceWidth = (lastWidth + DEFAULT_COLLUM - 1) / DEFAULT_COLLUM;
            sliceHeight = (lastHeight + DEFAULT_ROW - 1) / DEFAULT_ROW;
            row = DEFAULT_ROW;
            collum = DEFAULT_COLLUM;

            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < collum; j++)
                {
                    lastSliceData.Add(null);
                    currentSliceData.Add(null);
                }
            }
        }

        public static CaptureManger GetInstance()
        {
            if (gCaptureManager == null)
            {
                gCaptureManager = new CaptureManger();
            }
            return gCaptureManager;
        }

        /// <summary>
        /// Returns null when the screen copy fails, when saving a tile's JPEG fails, or when no
        /// tile changed. Otherwise it returns metadata.txt plus one {id}.jpg per changed tile, and
        /// the caller then owns those streams and must close them.
        /// </summary>
        public Dictionary<string, System.IO.MemoryStream> CaptureScreen(System.Drawing.Rectangle rect)
        {
            mJpgStreams.Clear();

            BitmapSource bs = ScreenCapture.CopyScreen(rect);
            if (bs == null)
            {
                log.Warn("fail to capture screen");
                return null;
            }

            if (bs.PixelHeight != lastHeight || bs.PixelWidth != lastWidth)
            {
                reset();
                init(bs.PixelWidth, bs.PixelHeight);
            }
            try
            {
                mergeSlices(bs);
            }
            catch (ScreenCaptureException e)
            {
                log.Warn("fail to merge slice", e);
                // Tiles swapped in before the failure were never sent, so the next frame sends
                // every tile again.
                reset();
                // Streams encoded before the failing tile are closed here, since no caller will
                // receive them.
                foreach (KeyValuePair<int, MemoryStream> kvp in mJpgStreams)
                {
                    kvp.Value.Close();
                }
                mJpgStreams.Clear();
                return null;
            }

            if (mJpgStreams.Count == 0)
            {
                return null;
            }

            constructMetadata();
            return constructFiles();
        }

        private void mergeSlices(BitmapSource bs)
        {
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < collum; j++)
                {
                    // Row-major tile id; with the 4×4 grid it runs from 0 to 15, e.g. row 2,
                    // column 1 gives 2×4+1 = 9.
                    int id = i * DEFAULT_ROW + j;
                    int x = j * sliceWidth;
                    int y = i * sliceHeight;
                    int w = sliceWidth;
                    if (j == collum - 1)
                    {
                        w = lastWidth - sliceWidth * j;
                    }
                    int h = sliceHeight;
                    if (i == row - 1)
                    {
                        h = lastHeight - sliceHeight * i;
                    }

                    // Bytes in one tile row; at 32 bits per pixel a 342-pixel row is 1368 bytes,
                    // and 192 rows need a 262656-byte buffer.
                    int stride = bs.Format.BitsPerPixel * w / 8;
                    int len = stride * h;

                    Int32Rect rect = new Int32Rect(x, y, w, h);
                    if (currentSliceData[id] == null)
                    {
                        currentSliceData[id] = new byte[len];
                    }
                    bs.CopyPixels(rect, currentSliceData[id], stride, 0);

                    // A tile is sent when it has no baseline or any byte differs. The swap makes
                    // the fresh bytes the new baseline and recycles the old baseline, or null on
                    // the first frame, as the next scratch buffer. The JPEG is encoded from the
                    // new baseline.
                    if (lastSliceData[id] == null || !compareByteArray(lastSliceData[id], currentSliceData[id], len))
                    {
                        //pre 교체
                        byte[] temp = lastSliceData[id];
                        lastSliceData[id] = currentSliceData[id];
                        currentSliceData[id] = temp;
                        MemoryStream jpgStream = WriteJpeg(lastSliceData[id], w, h, stride, DEFAULT_JPEG_QUALITY);
                        if (jpgStream == null)
                        {
                            throw new ScreenCaptureException();
                        }
                        mJpgStreams.Add(id, jpgStream);
                    }
                }
            }
        }

        /// <summary>
        /// The tile description becomes a JSON string stored in metadata.content, so metadata.txt
        /// carries it as a string field inside the outer JSON object.
        /// </summary>
        private void constructMetadata()
        {
            ContentMetadata contentMetadata = new ContentMetadata();
            contentMetadata.seq = gSeqNumber++;

            contentMetadata.sliceWidth = sliceWidth;
            contentMetadata.sliceHeight = sliceHeight;
            contentMetadata.width = lastWidth;
            contentMetadata.height = lastHeight;

            int count = mJpgStreams.Count;
            ContentMetadata.SliceInfo[] infos = new ContentMetadata.SliceInfo[count];
            int cnt = 0;
            foreach (int key in mJpgStreams.Keys)
            {
                ContentMetadata.SliceInfo info = new ContentMetadata.SliceInfo();
                info.cellId = key;
                info.fileName = string.Format("{0}.jpg", key);

                infos[cnt++] = info;
            }

            contentMetadata.slices = infos;

            metadata.content = JsonUtil.toJson(contentMetadata);
        }

        /// <summary>
        /// Clearing mJpgStreams hands the JPEG streams over to the returned dictionary; this class
        /// no longer references or closes them.
        /// </summary>
        private Dictionary<string, MemoryStream> constructFiles()
        {
            Dictionary<string, MemoryStream> res = new Dictionary<string, MemoryStream>();

            string content = JsonUtil.toJson(metadata);
            var metadataStream = new MemoryStream(Encoding.UTF8.GetBytes(content));
            res.Add(DEFALT_METADATA_FILENAME, metadataStream);

            foreach (var keyValue in mJpgStreams)
            {
                res.Add(string.Format("{0}.jpg", keyValue.Key), keyValue.Value);
            }
            mJpgStreams.Clear();
            return res;
        }

        /// <summary>
        /// Reads the buffer as 32-bit BGRA with the given stride and encodes one JPEG frame at the
        /// given quality (50 here, on the encoder's 1–100 scale). Only Save is inside the try: its
        /// failure is logged and returns null, which mergeSlices turns into ScreenCaptureException.
        /// </summary>
        private MemoryStream WriteJpeg(byte[] data, int width, int height, int stride, int quality)
        {
            BitmapSource encodingBitmapSource = BitmapSource.Create(width, height, 0, 0
                , System.Windows.Media.PixelFormats.Bgra32, null, data, stride);

            JpegBitmapEncoder encoder = new JpegBitmapEncoder();

            BitmapFrame encodeFrame = BitmapFrame.Create(encodingBitmapSource);
            encoder.Frames.Add(encodeFrame);

            encoder.QualityLevel = quality;
            
            MemoryStream stream = new MemoryStream();

            try
            {
                encoder.Save(stream);
                return stream;
            }
            catch (Exception e)
            {
                log.Info("fail to save jpg ", e);
                return null;
            }
        }

        private bool compareByteArray(byte[] first, byte[] second, int length)
        {
            for (int i = 0; i < length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Undoes the last mergeSlices by swapping every tile's buffers back and decrementing the
        /// sequence number. A changed tile regains its old baseline, or null, so it is sent again.
        /// An unchanged tile swaps two equal buffers and stays unchanged. A second call swaps
        /// forward again, so only one step can be undone.
        /// </summary>
        public void recover()
        {
            gSeqNumber--;
            log.Info("recover seq " + gSeqNumber);
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < collum; j++)
                {
                    int id = i * DEFAULT_ROW + j;
                    byte[] temp = lastSliceData[id];
                    lastSliceData[id] = currentSliceData[id];
                    currentSliceData[id] = temp;
                }
            }
        }
    }

    /// <summary>
    /// Outer object of metadata.txt. type is set to "frames" once in the CaptureManger constructor,
    /// content holds the serialised ContentMetadata, and additional is left unset.
    /// </summary>
    [DataContract]
    class Metadata
    {
        [DataMember]
        public string type;
        [DataMember]
        public string content;
        [DataMember]
        public string additional;
    }

    /// <summary>
    /// One frame's description: full size, nominal tile size (the last column and row may be
    /// smaller), and only the tiles in this upload; tiles missing from slices were unchanged.
    /// </summary>
    [DataContract]
    class ContentMetadata
    {
        [DataMember]
        public long seq;
        [DataMember]
        public int width;
        [DataMember]
        public int height;
        [DataMember]
        public int sliceWidth;
        [DataMember]
        public int sliceHeight;
        [DataMember]
        public SliceInfo[] slices;

        [DataContract]
        public class SliceInfo
        {
            [DataMember]
            public int cellId;
            [DataMember]
            public string fileName = "";
        }
    }
}
