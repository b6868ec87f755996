namespace VellaLix.Service.Types
{
    /// <summary>
    /// Meeting customisation. A zero screen limit means no limit has been received.
    /// </summary>
    public class DBCustomerInfo
    {
        /// <summary>
        /// 当前会议最大的实时画面数，会议控制界面需要根据该值判断：当实时画面数（含共享内容）超过该值的时候，结束共享不释放按钮需要可用。
        /// </summary>
        public int mMaxDisplayScreen = 0;

        /// <summary>
        /// app端会议界面标题。应用于手机端会控界面展示。
        /// </summary>
        public string mCustomerTitle = string.Empty;

        /// <summary>
        ///  是否允许发送录制状态被改变的通知 : 允许 - true; 不允许 - false
        /// </summary> 
        public bool mRecordStateNotify = true;
    }
}
