/*
 * Groups call statistics into plain nested records. MediaInfo holds arrays of audio and video
 * receive and send entries, used once for the people stream and once for content. NetworkInfo
 * holds round-trip, bandwidth, jitter and loss figures for each direction. No field is
 * initialised, so arrays and nested objects start null until a caller fills them.
 */
namespace VellaLix.Service.Types
{
    public class StatisticsInfo
    {
        public class VideoRxInfo
        {
            public string codecType;
            public string disName;
            public int actBw;
            public int frameRate;
            public string resolution;
        }

        public class VideoTxInfo
        {
            public string codecType;
            public int actBw;
            public int frameRate;
            public string resolution;
        }

        public class AudioInfo
        {
            public string codecType;
            public string disName;
            public int actBw;
        }

        public class MediaInfo
        {
            public AudioInfo[] audioRxInfo;
            public AudioInfo[] audioTxInfo;
            public VideoRxInfo[] videoRxInfo;
            public VideoTxInfo[] videoTxInfo;
        }

        public class NetworkInfo
        {
            public int rtt;
            public int rxDetectBw;
            public int rxJitter;
            public int rxLost;
            public int txDetectBw;
            public int txJitter;
            public int txLost;
        }

        public MediaInfo people;
        public MediaInfo content;
        public NetworkInfo networkInfo;
    }
}
