/*
 * Camera data models: one records a camera's location, name and whether it is preferred, one a
 * pan, tilt and zoom preset with a capture image path, and one the per-camera image parameters
 * keyed by mCameraKeyId. Only the parameter model has behaviour. Its Clone and Equals cover the
 * same seven fields, so a clone compares equal to its source until either object is changed.
 */
using System;

namespace VellaLix.Service.Types
{
    #region 相机自动切换数据模型结构
    /// <summary>
    /// 摄像头自动切换数据模型数据结构
    /// </summary>
    public class DBCameraAutoSwitchInfo
    {
        /// <summary>
        /// 相机位置
        /// </summary>
        public String mCameraLocation;

        /// <summary>
        /// 是否优先选择
        /// </summary>
        public bool mIsPrimaryCamera;
        /// <summary>
        /// 相机模型名称
        /// </summary>
        public String mCameraName;
    }

	#endregion

	#region 相机预置位数据模型
	/// <summary>
	/// Positions default to 0 and the capture path to empty, so a new preset reads as the zero
	/// position with no image.
	/// </summary>
	public class DBCameraPresetInfo
    {
        /// <summary>
        /// 云台相机水平位置
        /// </summary>
        public int mCameraPanPos = 0;
        /// <summary>
        /// 预置位截图的本地路径
        /// </summary>
        public string mCurPosImageCapturePath = string.Empty;

        /// <summary>
        /// 云台相机垂直位置
        /// </summary>
        public int mCameraTiltPos = 0;

        /// <summary>
        /// 云台相机变焦位置
        /// </summary>
        public int mCameraZoomPos = 0;

		/// <summary>
		/// Prints pan, tilt and zoom but not the capture path; pan 10, tilt 5 and zoom 2 give
		/// "DBCameraPresetInfo, Pan:10, Tilt: 5, zoom: 2".
		/// </summary>
		public override string ToString()
		{
			return "DBCameraPresetInfo, Pan:" + mCameraPanPos + ", Tilt: " + mCameraTiltPos + ", zoom: "+mCameraZoomPos;
		}
    }

	#endregion

	#region 摄像头参数设置数据模型
	/// <summary>
	/// 摄像头参数设置模型
	/// </summary>
	public class DBCameraParamSettingInfo
    {
        #region 数据结构定义
        /// <summary>
        /// 摄像头唯一标识符
        /// </summary>
        public String mCameraKeyId = string.Empty;
        /// <summary>
        /// 调整视频信号的彩色饱和度
        /// </summary>
        public int mSaturation = 0;
        /// <summary>
        /// 调整视频信号中的彩色分量
        /// </summary>
        public int mChroma = 0;
        /// <summary>
        /// 摄像头亮度设置
        /// </summary>
        public int mBrightness = 0;
        /// <summary>
        /// 摄像头对比度设置
        /// </summary>
        public int mContrast = 0;
        /// <summary>
        /// 调整摄像头图像与物体轮廓的锐利, 值越大图像越清晰
        /// </summary>
        public int mAcutance = 0;
        /// <summary>
        /// 是否进行垂直翻转  
        /// </summary>
        public bool mFlipVertical = false;
        #endregion

        #region 功能
        /// <summary>
        /// 深拷贝
        /// </summary>
        /// <returns></returns>
        public DBCameraParamSettingInfo Clone()
        {      
            // Every field is a value type or an immutable string, so copying each one yields an
            // object fully independent of the source.
            return new DBCameraParamSettingInfo
            {
                mCameraKeyId = this.mCameraKeyId,
                mSaturation = this.mSaturation,
                mChroma = this.mChroma,
                mBrightness = this.mBrightness,
                mContrast = this.mContrast,
                mAcutance = this.mAcutance,
                mFlipVertical = this.mFlipVertical
            };
        }

        /// <summary>
        /// Compares all seven fields. config must not be null, or the first field access throws
        /// NullReferenceException. This overload neither overrides object.Equals nor GetHashCode,
        /// so collections and object.Equals(object) still compare by reference.
        /// </summary>
        public bool Equals(DBCameraParamSettingInfo config)
        {
            return (config.mCameraKeyId == this.mCameraKeyId) && (config.mSaturation == this.mSaturation) &&
                (config.mChroma == this.mChroma) && (config.mBrightness == this.mBrightness) &&
                (config.mContrast == this.mContrast) && (config.mAcutance == this.mAcutance) &&
                (config.mFlipVertical == this.mFlipVertical);
        }

        /// <summary>
        /// Builds a single-line summary of the key and image settings for logging.
        /// </summary>
        public override string ToString()
        {
            return "mCameraKeyId: " + mCameraKeyId +", mSaturation: "+ mSaturation +", mChroma: "+ mChroma + ", mBrightness: " + mBrightness +", mAcutance: "
            + mAcutance + ", mFlipVertical: " +mFlipVertical;
        }

				#endregion
		}
		#endregion
}
