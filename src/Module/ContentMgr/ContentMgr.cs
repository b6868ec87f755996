/*
 * Turns sharing-state notifications into starting and stopping one ContentSender. A transition
 * into CONTENT_SHARED starts it with the notification's URL, resource id and key plus the
 * logged-in user id. Any other state shuts it down, and the last state is remembered.
 */
using log4net;
using VellaLix.Module.CTX;
using VellaLix.Utils.Common;

using VellaLix.Module.RestAPI;

namespace VellaLix.Module.ContentMgr
{
    public class ContentMgr
    {
        private static ILog log = LogManager.GetLogger(typeof(ContentMgr).Name);

        private RestAPI.RestAPI mRestAPI;
        private ContentSender mSender;
        private WinXYSDK.ContentStateManaged mState;

        public ContentMgr(RestAPI.RestAPI restAPI, IContentSenderCabllbacks callbacks)
        {
            mRestAPI = restAPI;
            mSender = new ContentSender(callbacks);
            mState = WinXYSDK.ContentStateManaged.NO_SHARED;
        }

        public void shutdown()
        {
            mSender.shutdown();
        }

        ~ContentMgr()
        {
        }

        public void setSeleteScreenRect(System.Drawing.Rectangle rect)
        {
            mSender.setSeleteScreenRect(rect);
        }

        /// <summary>
        /// A null notification is ignored and leaves mState unchanged; repeated CONTENT_SHARED
        /// notifications do not restart the sender, because only a transition into that state calls
        /// start.
        /// </summary>
        public void onPictureSharingStateChanged(WinXYSDK.ContentStateInfoManaged info)
        {
            if (info == null)
            {
                return;
            }

            if (WinXYSDK.ContentStateManaged.CONTENT_SHARED == info.contentState)
            {
                if (WinXYSDK.ContentStateManaged.CONTENT_SHARED != mState)
                {
                    string userId = string.Empty;
                    try
                    {
                        // If reading the profile id throws, the id falls back to empty, and
                        // ContentSender then leaves out the user_id parameter.
                        userId = string.Format("{0}", mRestAPI.loginData.userProfile.id);
                    }
                    catch (System.Exception)
                    {
                        userId = string.Empty;
                    }
                    mSender.start(info.restUrl, info.contentResourceId, info.contentKey, userId);
                }
            }
            else
            {
                mSender.shutdown();
            }
            mState = info.contentState;
        }
    }
}
