/*
 * Defines the data contracts for whiteboard JSON messages and the helpers that parse them.
 * ParseCommandType reads only the type field of an incoming message so the caller can pick a
 * handler, and ConverterToStartOrStopData deserializes a start/stop message in full. Page lists
 * and start/stop messages both carry a size string of the form WIDTHxHEIGHT. GetSize splits that
 * string on 'x' and falls back to 1280x720 when no usable size is found. StartOrStopData is also
 * filled in for outgoing messages, where a non-null url marks a start and a null url marks a stop.
 */
using System;
using VellaLix.Utils.Common;
using System.Runtime.Serialization;


namespace VellaLix.Module.WebSocket
{
    /// <summary>
    /// 白板协议响应消息数据模型
    /// </summary>
    [DataContract]
    public class PageListData
    {
        /// <summary>
        /// 白板协议类型
        /// </summary>
        [DataMember(IsRequired = false)]
        public int type { get; set; }
         /// <summary>
        /// 所有页面信息
        /// </summary>
        [DataMember(IsRequired = false)]
        public Page[] p { get; set; }
         /// <summary>
        /// 白板总页数
        /// </summary>
        [DataMember(IsRequired = false)]
        public int c { get; set; }

        /// <summary>
        /// 解析白板大小
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void GetSize(out int width, out int height)
        {
            // These defaults stay in place when p is null or no page has a prop that splits into
            // two parts.
            width = 1280;
            height = 720;
            if (p!=null)
            {
                foreach (Page page in p)
                {
                    // Pages with an empty prop are skipped. The first page whose prop splits into
                    // at least two parts decides the size and ends the search.
                    if (!System.String.IsNullOrEmpty(page.prop))
                    {
                        // Splitting "1920x1080" gives the parts "1920" and "1080". Any part after
                        // the second, as in "1920x1080x2", is ignored.
                        string[] sizes = page.prop.Split('x');
                        if (sizes.Length>=2)
                        {
                            // int.TryParse writes 0 when the text is not a number, so a prop of
                            // "abcx720" yields width 0 and height 720 rather than the default
                            // width.
                            int.TryParse(sizes[0], out width);
                            int.TryParse(sizes[1], out height);
                            return;
                        }
                    }
                }

            }
        }
        
    }

    /// <summary>
    /// 白板页面详情
    /// </summary>
    [DataContract]
    public class Page
    {
        /// <summary>
        /// 资源地址
        /// </summary>
        [DataMember(IsRequired = false)]
        public string url { get; set; } 
        /// <summary>
        /// 类型
        /// </summary>
        [DataMember(IsRequired = false)]
        public int media { get; set; }
 		/// <summary>
        /// 详细属性，XXX(宽)xYYY(高)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string prop { get; set; } 

    }

    /// <summary>
    ///  0-start_stop
    /// </summary>
    [DataContract]
    public class StartOrStopData
    {
        /// <summary>
        /// WhiteboardJsonDataHelper.ParseCommandType reads this code from incoming messages, and
        /// outgoing start/stop messages set it to START_STOP.
        /// </summary>
        [DataMember(IsRequired = false)]
        /// <summary>
        /// 0 -start_stop 3-get_existing_lines
        /// </summary>
        public int type { get; set; }
        
        /// <summary>
        /// 服务地址
        /// </summary>
        [DataMember(IsRequired = false)]
        public object url { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        [DataMember(IsRequired = false)]
        public int media { get; set; }
        /// <summary>
        ///XXXxYYY的格式,XXX表示宽，YYY表示高。
        /// </summary>
        [DataMember(IsRequired = false)]
        public string prop { get; set; }

        /// <summary>
        /// A non-null url marks a start message. InitializeAsStopData clears url, so stop data
        /// reports false.
        /// </summary>
        public bool IsStart()
        {
            bool ret = false;
            if (url!=null)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Leaves prop empty, so GetSize on this data returns false and keeps the 1280x720 default.
        /// </summary>
        public void InitializeAsStartData(String targetUrl,int mediaType)
        {
            this.type = (int)WhiteboardCommandType.START_STOP;
            this.url = targetUrl;
            this.media = mediaType;
            this.prop = "";
        }

        public void InitializeAsStartData(String targetUrl, int mediaType,String detailProp)
        {
            this.type = (int)WhiteboardCommandType.START_STOP;
            this.url = targetUrl;
            this.media = mediaType;
            this.prop = detailProp;
        }

        /// <summary>
        /// Only type and url are reset; media and prop keep whatever they held before.
        /// </summary>
        public void InitializeAsStopData()
        {
            this.type = (int)WhiteboardCommandType.START_STOP;
            this.url = null;
        }

        /// <summary>
        /// 返回白板大小
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public bool GetSize(out int width, out int height)
        {
            bool ret = false;
            width = 1280;
            height = 720;
            if (!System.String.IsNullOrEmpty(prop))
            {
                string[] sizes = prop.Split('x');
                if (sizes.Length >= 2)
                {
                    // True only when both parts parse. Because && stops after a failed width,
                    // "wx600" gives width 0, height 720 and false, while "1920x1080" gives 1920,
                    // 1080 and true.
                    ret = int.TryParse(sizes[0], out width) && int.TryParse(sizes[1], out height);
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Carries only the command code. It is used to read the type of any incoming message and to
    /// send commands that need no other fields, such as GET_PAGES, GET_EXISTING_LINES and
    /// CLEAR_ALL_LINES.
    /// </summary>
    [DataContract]
    public class CommandTypeMetaData
    {
        /// <summary>
        /// 0 -start_stop 3-get_existing_lines
        /// </summary>
        [DataMember(IsRequired = false)]
        public int type { get; set; }
    }
    
    public class WhiteboardJsonDataHelper
    {
        /// <summary>
        /// 解析到的消息，可能返回WhiteboardCommandType.UNKNOWN，需要另外进行判空
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public static WhiteboardCommandType ParseCommandType(String jsonStr)
        {
            WhiteboardCommandType ret = WhiteboardCommandType.UNKNOWN;
            Object parsed = JsonUtil.toObject(jsonStr, typeof(CommandTypeMetaData));
            if (parsed != null)
            {
                CommandTypeMetaData metaData = parsed as CommandTypeMetaData;
                // A code that is not a member of WhiteboardCommandType leaves the result at
                // UNKNOWN rather than producing an undefined enum value.
                if (metaData!=null && Enum.IsDefined(typeof(WhiteboardCommandType), metaData.type))
                {
                    ret = (WhiteboardCommandType)Enum.ToObject(typeof(WhiteboardCommandType), metaData.type);
                }
            }

            return ret;
        }

        public static StartOrStopData ConverterToStartOrStopData(String jsonStr)
        {
            StartOrStopData ret = null;
            Object parsed = JsonUtil.toObject(jsonStr, typeof(StartOrStopData));
            if (parsed!=null)
            {
                // The as cast yields null if the parsed object is of another type, so callers must
                // check for null.
                ret = parsed as StartOrStopData;
            }

            return ret;
        }

    }
}
