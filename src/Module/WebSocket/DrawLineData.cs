/*
 * Builds and reads whiteboard line messages. DrawLineRequestData turns a list of WPF points into
 * integer WhiteboardPoints and writes them out as hand-built JSON through
 * WhiteboardPoint.ToJsonString. DrawLineResponseData is filled by data-contract deserialization
 * and queried through two methods. Both sides share one convention: a point may carry color c and
 * width w, and a last point whose w is 0 marks the end of a line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace VellaLix.Module.WebSocket
{
    /// <summary>
    /// judge the request draw line data object
    /// </summary>

    [DataContract]
    public class DrawLineRequestData
    {
        /// <summary>
        /// IsRequired = false lets a message without this member still deserialize, leaving the
        /// default value.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int type { get; set; }
        [DataMember(IsRequired = false)]
        public WhiteboardPoint[] p { get; set; }

        /// <summary>
        /// the request draw line data structure
        /// </summary>
        /// <param name="pointList">line point list</param>
        /// <param name="isComplete">is complete for last line point</param>
        /// <param name="color">request draw line color</param>
        /// <param name="width">request draw line width</param>
        public DrawLineRequestData(List<Point> pointList, bool isComplete, string color = "", int width = 0)
        {
            // Coordinates below are truncated toward zero by the int cast, so 12.7 becomes 12.
            type = (int)WhiteboardCommandType.DRAW_LINE;
            List<WhiteboardPoint> pList = new List<WhiteboardPoint>();
            if (pointList.Count > 0)
            {
                for (int i = 0; i < pointList.Count; i++)
                {
                    // Only the first point gets color and width, and only when color is non-empty;
                    // with the default empty color no point carries style.
                    if (i == 0 && color != "")
                    {
                        pList.Add(new WhiteboardPoint((int)pointList[i].X, (int)pointList[i].Y, color, width));
                    }
                    else
                    {
                        pList.Add(new WhiteboardPoint((int)pointList[i].X, (int)pointList[i].Y));
                    }
                }

                if (isComplete)
                {
                    // Marks the line end by setting the last point's w to 0, the value IsLineEnd
                    // tests. On a one-point styled line this replaces the width but keeps the
                    // color.
                    pList[pList.Count - 1].w = 0;
                }

                // With an empty list p stays null, and ToJsonString then writes an empty array.
                p = pList.ToArray();
            }
        }

        /// <summary>
        /// conver request object to json string
        /// </summary>
        /// <returns></returns>
        public string ToJsonString()
        {
            // Doubled braces are format escapes for literal braces. Each point is followed by a
            // comma, and the trailing one is trimmed, so two points give
            // {"type":T,"p":[{"x":1,"y":2,"c":"red","w":3},{"x":4,"y":5}]}.
            string json = string.Format("{{\"type\":{0},\"p\":[", type);
            if (p != null)
            {
                foreach (var item in p)
                {
                    json += item.ToJsonString();
                    json += ",";
                }
                json = json.TrimEnd(new char[] { ',' });
            }

            json += "]}";

            return json;
        }
    }

    /// <summary>
    /// response draw line data structure
    /// </summary>

    [DataContract]
    public class DrawLineResponseData
    {
        [DataMember(IsRequired = false)]
        public int type { get; set; }
        [DataMember(IsRequired = false)]
        public string id { get; set; }
        [DataMember(IsRequired = false)]
        public int seq { get; set; }
        [DataMember(IsRequired = false)]
        public int c { get; set; }
        [DataMember(IsRequired = false)]
        public WhiteboardPoint[] p { get; set; }

        /// <summary>
        /// check whether the line color and width is be defined
        /// </summary>
        /// <param name="definedColor"></param>
        /// <param name="definedWidth"></param>
        /// <returns></returns>
        public bool IsColorAndWidthDefined(out string definedColor, out int definedWidth)
        {
            // Takes the color and width of the first point with a non-null c and a w above 0, so
            // an end marker with w 0 never counts. When no point qualifies, it returns false with
            // an empty color and width 0.
            bool isDefined = false;
            definedColor = string.Empty;
            definedWidth = 0;

            if (p != null)
            {
                foreach (var item in p)
                {
                    if (item.c != null && item.w != null && item.w > 0)
                    {
                        definedColor = item.c;
                        definedWidth = item.w.Value;
                        isDefined = true;
                        break;
                    }
                }
            }

            return isDefined;
        }

        /// <summary>
        /// judge the line is complete or not
        /// </summary>
        /// <returns></returns>
        public bool IsLineEnd()
        {
            // True only when the last point's w is present and equals 0; a null or empty p gives
            // false.
            bool isLineEnd = false;

            if (p != null && p.Length > 0)
            {
                if (p[p.Length - 1].w != null)
                {
                    if (p[p.Length - 1].w == 0)
                    {
                        isLineEnd = true;
                    }
                }
            }

            return isLineEnd;
        }
    }

    /// <summary>
    /// whiteboard point data structure
    /// </summary>
    [DataContract]
    public class WhiteboardPoint
    {
        /// <summary>
        /// Leaves x and y at 0 and c and w null.
        /// </summary>
        public WhiteboardPoint()
        {
            return;
        }

        public WhiteboardPoint(int pointX, int pointY)
        {
            x = pointX;
            y = pointY;
            c = null;
            w = null;
        }

        /// <summary>
        /// A width-only point, whose JSON form has x, y and w.
        /// </summary>
        public WhiteboardPoint(int pointX, int pointY, int width)
        {
            x = pointX;
            y = pointY;
            c = null;
            w = width;
        }

        public WhiteboardPoint(int pointX, int pointY, string color, int width)
        {
            x = pointX;
            y = pointY;
            c = color;
            w = width;
        }

        /// <summary>
        /// the conver the point to json string
        /// </summary>
        /// <returns></returns>
        public string ToJsonString()
        {
            string p;

            // The JSON shape follows which optional values are set: w alone, c with w, or neither.
            // A color without a width falls into the last case, so c is left out of the output.
            if (c == null && w != null)
            {
                p = string.Format("{{\"x\":{0},\"y\":{1},\"w\":{2}}}", x, y, w);
            }
            else if (c != null && w != null)
            {
                p = string.Format("{{\"x\":{0},\"y\":{1},\"c\":\"{2}\",\"w\":{3}}}", x, y, c, w);
            }
            else
            {
                p = string.Format("{{\"x\":{0},\"y\":{1}}}", x, y);
            }

            return p;
        }

        [DataMember(IsRequired = false)]
        public int x { get; set; }
        [DataMember(IsRequired = false)]
        public int y { get; set; }
        [DataMember(IsRequired = false)]
        public string c { get; set; }
        /// <summary>
        /// Nullable so that an absent width can be told apart from 0, which marks the line end.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? w { get; set; }
    }
}
