/*
 * Carries video send and receive limits and a layout mode defaulting to "1+N" as public fields;
 * the encoder group list starts empty rather than null.
 */
using System.Collections.Generic;

namespace VellaLix.Service.Types
{
    public class AppVideoParam
    {
        public List<string> EncoderGroupsPVTX;
        public string MaxTxResolution;
        public int MaxTxFrameRate;
        public string MaxRxResolution;
        public int MaxRxFrameRate;
        public int MaxBandwidth;
        public string layoutMode = "1+N";

        public AppVideoParam()
        {
            this.EncoderGroupsPVTX = new List<string>();
        }
    }
}
