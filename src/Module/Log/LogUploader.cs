/*
 * Packs the app's log folder into a zip, posts it to the log server and reports the outcome
 * through ILogUploaderCallbacks; it also uploads crash dumps and audio-enhancement folders.
 * uploadLog, updateLogServer and uploadAudioEnhancement post their work to mHandler, and the
 * posted actions share mComments, mCurLogType and uploadFromNconsole. A log upload copies log\
 * into the full_log\ staging folder, zips it there, reads the zip into one buffer and sends one
 * POST. handleLogUploadResult then deletes the staging folder and, on success, renames pending
 * dumps so that the next scan deletes them. Audio folders are zipped in place and sent in 40 MiB
 * chunks with progress reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using VellaLix.Utils.http;
using VellaLix.Utils.Common;
using log4net;
using VellaLix.Utils;
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;

namespace VellaLix.Module.Log
{
    public class LogUploader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LogUploader).Name);

        /// <summary>
        /// 串行处理log相关的消息
        /// </summary>

        Handler mHandler;

        /// <summary>
        /// 日志服务器地址是否合法
        /// </summary>
        private bool IsLogServerValid = false;

        /// <summary>
        /// 从NConsole上传还是本地上传
        /// </summary>
        private bool uploadFromNconsole = false;

        /// <summary>
        /// Source folder scanned for logs and .dmp files; the constructor sets it with a trailing
        /// backslash.
        /// </summary>
        String STR_LOG_FOLDER;

        /// <summary>
        /// Staging copy of the log folder. The zip is written inside it, so deleting this folder
        /// also removes the pending zip.
        /// </summary>
        String STR_LOG_UPLOAD_FOLDER;//FullLog
        String STR_LOG_UPLOAD_ZIP_PATH;

        RestAPI.RestAPI mRestAPI;
        ILogUploaderCallbacks mCallbacks;

        /// <summary>
        /// 上传附带的说明
        /// </summary>
        String mComments = "desk_feedback";
        /// <summary>
        /// Suffix that marks a dump as already uploaded; getUnloadCrashfiles deletes files ending
        /// with it and returns the rest.
        /// </summary>
        String unloadCrashfilePostFix = "_upload.dmp";

        /// <summary>
        /// Byte totals for the current audio upload; progress is reported as mAEDataSendLen * 100 /
        /// mAEDataToSendTotalLen.
        /// </summary>
        long mAEDataToSendTotalLen;
        long mAEDataSendLen;
        /// <summary>
        /// Log type passed in every callback. doUpload, doUploadLastCrash and
        /// uploadAudioEnhancementAction set it, while the leftover resend in updateLogServer keeps
        /// whatever value was set last.
        /// </summary>
        LogType mCurLogType;
        /// <summary>
        /// Folder that startSendFile deletes once every chunk has been accepted.
        /// </summary>
        string mAEDataPath = "";

        /// <summary>
        /// First part of every comments query value, e.g.
        /// WinPC_feedback_&lt;version&gt;_desk_feedback.
        /// </summary>
        String STR_CLIENT_TYPE = "WinPC";


        /// <summary>
        /// appDataPath must not be null. For C:\App it yields C:\App\log\, C:\App\full_log\ and
        /// C:\App\full_log\galvelio_desk.zip; mHandler is created here and kept until shutdown.
        /// </summary>
        public LogUploader(RestAPI.RestAPI restAPI, ILogUploaderCallbacks callbacks, string appDataPath, WinDeviceType winClientType)
        {
            // The path pieces below are joined by plain concatenation, so the separator has to be
            // present first.
            if(!appDataPath.EndsWith("\\"))
            {
                appDataPath+="\\";
            }
            STR_LOG_FOLDER = appDataPath + "log\\";
            STR_LOG_UPLOAD_FOLDER = appDataPath + "full_log\\";
            STR_LOG_UPLOAD_ZIP_PATH = STR_LOG_UPLOAD_FOLDER + "galvelio_desk.zip";

            mRestAPI = restAPI;
            mCallbacks = callbacks;
            mHandler = new Handler("LogMgrThread");

            IsLogServerValid = false;
            if (winClientType == WinDeviceType.WIN_CLIENT_BRUCE)
            {
                STR_CLIENT_TYPE = "Bruce";
            }
        }

		/// <summary>
		/// Sets mHandler to null, so uploadLog, updateLogServer and uploadAudioEnhancement must not
		/// be called afterwards; a second shutdown does nothing.
		/// </summary>
		public void shutdown()
		{
			if (mHandler != null)
			{
				mHandler.shutdown();
				mHandler = null;
			}
		}

        /// <summary>
        /// Returns at once and the upload runs when the posted action executes. With fromConsole
        /// true, the result callback in handleLogUploadResult is skipped, but the early failure
        /// paths in startSendCommands still report.
        /// </summary>
        public void uploadLog(string comment, bool fromConsole = false)
        {
            mHandler.postAction(() =>
                {
                    doUpload(comment, fromConsole);
                });
        }

        /// <summary>
        /// uploadFromNconsole is set before startZipUploadLogs, so the result callback of this
        /// upload already sees it.
        /// </summary>
        private void doUpload(String comment, bool fromConsole)
        {
            // Set before sending because startSendCommands and handleLogUploadResult report
            // whatever mCurLogType holds.
            mCurLogType = LogType.LOG_TYPE_APP;
            uploadFromNconsole = fromConsole;
            startZipUploadLogs(comment);
        }

        /// <summary>
        /// An empty or null server only marks the server invalid. A valid one queues a retry of a
        /// zip left from an earlier attempt, then the crash dump upload.
        /// </summary>
        public void updateLogServer(String logServer)
        {
			log.Info("onServerConfigDataChanged");

            if (logServer == null || logServer == "")
            {
                IsLogServerValid = false;
                return;
            }

            // Set on the caller's thread before the actions below are posted, so those actions
            // read the new value.
            IsLogServerValid = true;

            //good,valid log server
            mHandler.postAction(() =>
                {
                    // Only the zip is checked here. It lives inside the staging folder, so the
                    // folder check in startZipUploadLogs also passes. The resend uses mComments,
                    // which holds the last comment used and is desk_feedback at first.
                    if (File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
                    {
                        startZipUploadLogs(mComments);
                    }
                });

            uploadLastCrashLog();
        }

        private void uploadLastCrashLog()
        {
            mHandler.postAction(() =>
                {
                    doUploadLastCrash();
                });
        }

        /// <summary>
        /// Recursively lists .dmp files under the log folder, deletes those already marked with
        /// _upload.dmp and returns the rest, or null when none remain. Example: log\a.dmp and
        /// log\sub\b_upload.dmp give [log\a.dmp] and delete b_upload.dmp. Directory.GetFiles throws
        /// if the log folder is missing.
        /// </summary>
        private List<String> getUnloadCrashfiles()
        {
            //查询文件夹&子文件夹中所有的dmp文件
            string[] dmpFiles = Directory.GetFiles(STR_LOG_FOLDER, "*.dmp", SearchOption.AllDirectories);//搜索可以选择不同的条件

            List<String> unLoadDumpFiles = new List<String>();
            foreach(string p in dmpFiles)
            {
                if(!p.EndsWith(unloadCrashfilePostFix))
                {
                    unLoadDumpFiles.Add(p);
                }
                else
                {
                    File.Delete(p);
                }
            }
            if(unLoadDumpFiles.Count == 0)
            {
                return null;
            }
            return unLoadDumpFiles;
        }

        private void doUploadLastCrash()
        {
            try
            {
                // Set first so that the send at the end reports as a crash upload.
                mCurLogType = LogType.LOG_TYPE_APP_CRASH;
                if (IsLogServerValid == false)
                {
                    log.Error("Log server is empty, log can't be uploaded");
                    return;
                }

                //查询文件夹&子文件夹中所有的dmp文件
                List<String> unLoadDumpFiles = getUnloadCrashfiles();
                // With no unsent dumps there is no crash upload, and nothing is reported.
                if (unLoadDumpFiles == null)
                {
                    return;
                }
                // This value stays in mComments afterwards, so a later leftover resend from
                // updateLogServer carries it.
                mComments = "Crashed auto upload";
                // The whole log folder is copied, so the crash zip carries the logs as well as the
                // dumps.
                CopyFiles(STR_LOG_FOLDER,STR_LOG_UPLOAD_FOLDER);
                CompressDirectory(STR_LOG_UPLOAD_FOLDER, STR_LOG_UPLOAD_ZIP_PATH);
            }
            catch (Exception e)
            {
                log.Error("startZipUploadLogs exception: " + e);
            }

            // Also reached after a caught exception, so a zip left by an earlier step or run is
            // still sent; the early returns above skip this.
            if (Directory.Exists(STR_LOG_UPLOAD_FOLDER)
                && File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
            {
                startSendCommands(mComments, true, true, true);
            }
        }

        /// <summary>
        /// A zip still in the staging folder is sent instead of building a new one. In that case
        /// IsLogServerValid is not checked, and the zip is labelled as feedback whatever run
        /// created it.
        /// </summary>
        public void startZipUploadLogs(string comments)
        {
            try
            {
                mComments = comments;
                if (Directory.Exists(STR_LOG_UPLOAD_FOLDER)
                    && File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
                {
                    startSendCommands(comments, true, true, false);
                    log.Info("upload pending zip file to server");
                    return;
                }

                //no pending file to be uploaded
                if (IsLogServerValid == false)
                {
                    log.Error("Log server is empty, log can't be uploaded");
                    return;
                }

                // Reached only with a known server, because building a new zip requires one while
                // the pending-zip resend above does not.
                CopyFiles(STR_LOG_FOLDER, STR_LOG_UPLOAD_FOLDER);
                CompressDirectory(STR_LOG_UPLOAD_FOLDER, STR_LOG_UPLOAD_ZIP_PATH);

            }
            catch (Exception e)
            {
                log.Error("startZipUploadLogs exception: " + e);
            }

            // Runs after a caught exception as well. If CopyFiles found no log folder, the staging
            // folder is absent and nothing is sent or reported.
            if (Directory.Exists(STR_LOG_UPLOAD_FOLDER)
                && File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
            {
                startSendCommands(comments, true, true, false);
            }
        }

        /// <summary>
        /// Adds every file under sInDir with a path relative to it and commits each file on its
        /// own; a failure is logged, and entries already committed stay in the zip.
        /// </summary>
        private void CompressDirectory(string sInDir, string sOutFile)
        {
            // The file list is taken before the zip is created, so a zip written inside sInDir is
            // not added to itself.
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            // Number of characters cut from each path. For C:\App\full_log\ (16 characters) it is
            // 16, so C:\App\full_log\sub\a.txt becomes sub\a.txt; without the trailing separator
            // it is 15 + 1.
            int iDirLen = (sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar) ? sInDir.Length : sInDir.Length + 1;

            using (ZipFile zipFile = ZipFile.Create(sOutFile))//创建zip文件
            {
                try
                {
                    string sEntryName;
                    foreach (string file in sFiles)
                    {
                        sEntryName = file.Substring(iDirLen); //截取文件目录名
                        //开始更新
                        zipFile.BeginUpdate();
                        //要压缩的文件信息
                        zipFile.Add(file, sEntryName);
                        //提交添加
                        zipFile.CommitUpdate();
                    }
                }
                catch (Exception e)
                {
                    log.Warn("fail to compress directory "+e.Message);
                }
            }
        }

        /// <summary>
        /// Builds the comments query, reads the whole staging zip and posts it, with crashed
        /// choosing the _crash_ or _feedback_ label. All three calls in this class pass true for
        /// withLog and inWifi. The query is appended with &amp;, so the server URI must already
        /// carry a query string.
        /// </summary>
        private void startSendCommands(string comments, bool withLog, bool inWifi, bool crashed)
        {
            String stringUrl = mRestAPI.getLogUploadServerUri().ToString();
            
            byte[] dataBuffer = null;
            string commentType = "";

            if (crashed == false)
            {
                // Example: WinPC_feedback_<version>_desk_feedback, which is then escaped with
                // Uri.EscapeDataString.
                commentType = STR_CLIENT_TYPE + "_feedback_" + VersionUtil.getSoftwareVersion()+"_" + comments;
            }
            else
            {
                commentType = STR_CLIENT_TYPE + "_crash_" + VersionUtil.getSoftwareVersion()+"_" + comments;
            }

            stringUrl += "&comments=" + Uri.EscapeDataString(commentType);

            if (withLog == true)
            {
                if (File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
                {
                    try
                    {
                        using (FileStream theFileStream = new FileStream(STR_LOG_UPLOAD_ZIP_PATH,
            FileMode.Open, FileAccess.Read))
                        {
                            // 314572800 bytes is 300 MiB. A zip above that size is dropped together
                            // with the staging folder and all unsent dumps, and reported as failure
                            // code -1.
                            if(theFileStream.Length > 314572800)
                            {
                                theFileStream.Close();
                                //将要对文件进行操作
                                if (Directory.Exists(STR_LOG_UPLOAD_FOLDER))
                                {
                                    Directory.Delete(STR_LOG_UPLOAD_FOLDER, true);
                                }
                                List<String> unLoadDumpFiles = getUnloadCrashfiles();
                                if(unLoadDumpFiles != null)
                                {
                                    foreach(string p in unLoadDumpFiles)
                                    {
                                        try
                                        {
                                            File.Delete(p);
                                        }
                                        catch(Exception ex)
                                        {
                                            log.Warn("delete " + p + " failed: !!"+ex);
                                        }
                                    }
                                }
                                log.Warn("upload log failed: beyond max log size 300M.");
                                mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                                return;
                            }

                            // The whole zip, up to the 300 MiB cap, is held in one buffer and sent
                            // as one request body.
                            dataBuffer = new Byte[theFileStream.Length];
                            theFileStream.Read(dataBuffer, 0, dataBuffer.Length);
                        }
                    }
                    catch (Exception e)
                    {
                        // After a read failure dataBuffer stays null, and the request below is
                        // still posted.
                        log.Info("upload log exception:" + e);
                    }
                }
                else
                {
                    // With no zip there is no request. The failure is reported even for
                    // console-triggered uploads, and the staging folder is left as it is.
                    mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                    return;
                }
            }

            if (inWifi == true)
            {
                //do upload
                log.Info("<--log upload--> urlWithData:" + stringUrl);
                HttpPost httpPost = new HttpPost(ResourceHelper.CreateUri(stringUrl));
                httpPost.setData(dataBuffer);
                // Sends on this thread with a timeout of 120 s, so the response is handled before
                // the next queued log task starts.
                handleLogUploadResult(HttpConnector.sendExecute(httpPost, 120, null));
            }
        }

        /// <summary>
        /// Turns the response into ret and code: null gives -1 and -1, a failed response gives -1
        /// and its HTTP code, and success gives 0 and 200.
        /// </summary>
        private void handleLogUploadResult(HttpResponse httpResponse)
        {
            int ret = -1;
            int code = -1;
            // The staging folder, and the zip with it, is removed whatever the outcome, so a
            // failed upload leaves nothing for updateLogServer to resend.
            if (Directory.Exists(STR_LOG_UPLOAD_FOLDER))
            {
                Directory.Delete(STR_LOG_UPLOAD_FOLDER, true);
            }

            if (httpResponse == null)
            {
                log.Info("<--log upload--> httpResponse is null:");
                ret = -1;
                code = -1;
            }
            else if (!httpResponse.isSuccess())
            {
                log.Info("<--log upload--> response is not success, code: " + httpResponse.Code);
                ret = -1;
                code = httpResponse.Code;
            }
            else
            {
                log.Info("<--log upload--> response is success ");
                ret = 0;
                code = 200;
                //如果有之前出现问题没有发送的crash log
                List<String> unLoadDumpFiles = getUnloadCrashfiles();
                // On success each pending dump is renamed, e.g. log\crash1.dmp to
                // log\crash1_upload.dmp, so the next getUnloadCrashfiles call deletes it instead
                // of sending it again.
                if(unLoadDumpFiles != null)
                {
                    foreach (string p in unLoadDumpFiles)
                    {
                        string newFileName;
                        string recentPath = p;
                        int cutter = recentPath.LastIndexOf(".");
                        newFileName = recentPath.Remove(cutter);
                        if(newFileName != null)
                        {
                            newFileName +=unloadCrashfilePostFix;
                            try
                            {
                                File.Move(recentPath, newFileName);
                            }
                            catch (Exception ex)
                            {
                                log.Error("copy " + p + " exception: !!" + ex);
                            }
                        }
                    }        
                }
            }

            // Console-triggered uploads get no result callback here. The flag is cleared
            // afterwards, so the next upload reports unless it sets the flag again.
            if(!uploadFromNconsole)
            {
                mCallbacks.onLogUploadResult(mCurLogType, ret == 0, code);
            }

            uploadFromNconsole = false;
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="source">文件目录</param>
        /// <param name="target">目标目录</param>
        public void CopyFiles(string source, string target)
        {
            try
            {
                // Returns without creating target, so the callers' staging-folder checks then skip
                // the send unless an older staging folder exists.
                if (!Directory.Exists(source))
                {
                    log.Error("source directory isn't existing!!!");
                    return;
                }
                if (!Directory.Exists(target))
                {
                    Directory.CreateDirectory(target);
                }
                // Files in subfolders keep their path below source, as crash dumps may lie there.
                string[] files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
                if (files.Length > 0)
                {
                    string fname;
                    foreach (string p in files)
                    {
                        // source ends with a backslash, so the substring is relative:
                        // C:\App\log\sub\a.dmp under C:\App\log\ gives sub\a.dmp, which is joined
                        // to target with an extra backslash.
                        fname = target + "\\" + p.Substring(source.Length);
                        try
                        {
                            // Creates the file's subfolder first, since File.Copy fails when the
                            // target folder is missing.
                            Directory.CreateDirectory(Path.GetDirectoryName(fname));
                            // Overwrites earlier copies; a failing file is logged and the rest are
                            // still copied.
                            File.Copy(p, fname, true);
                        }
                        catch(Exception ex)
                        {
                            log.Error("copy " + p + " exception: !!" + ex);
                        }
                    }   
                }
            }
            catch (Exception exp)
            {
                log.Error("copy file exception: ", exp);
            }
        }

        /// <summary>
        /// 开启一个线程开始发送文件中的内容
        /// </summary>
        public void uploadAudioEnhancement(string path,string comment)
        {
            mHandler.postAction(() =>
                {
                    uploadAudioEnhancementAction(path, comment);
                });
        }

        void uploadAudioEnhancementAction(string path, string comment)
        {
            mComments = comment;
            mAEDataPath = path;
            // Enum ToString gives the member name, so only the comment LOG_TYPE_AE_DIAGNOSIS
            // selects the diagnosis type, and any other comment counts as an original stream.
            mCurLogType = mComments == LogType.LOG_TYPE_AE_DIAGNOSIS.ToString() ? LogType.LOG_TYPE_AE_DIAGNOSIS : LogType.LOG_TYPE_AE_ORI_STREAM;
            log.Info("uploadAudioEnhancementAction, comment: " + comment);

            try
            {
                if (!Directory.Exists(path))
                {
                    log.Warn("uploadAudioEnhancementAction, not existed path: " + path);
                    mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                    return;
                }

                // The zip is named after the comment and placed inside the folder being zipped,
                // e.g. D:\ae with comment x gives D:\ae\x.zip.
                string zipFilePath = (path[path.Length - 1] == Path.DirectorySeparatorChar) ? path + comment : path + "\\" + comment;
                zipFilePath += ".zip";
                // Otherwise CompressDirectory would list an old zip and pack it into the new one.
                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }
                
                // CompressDirectory catches its own errors, so a partly written zip is still sent.
                CompressDirectory(path, zipFilePath);
                
                //获取文件流
                startSendFile(comment, zipFilePath);

			}
			catch (Exception e)
			{
                log.Info("uploadAudioEnhancementAction, e: " + e);
                mCallbacks.onLogUploadResult(mCurLogType, false, -1);
			}
			
        }

        /// <summary>
        /// 分批次上传文件
        /// </summary>
        /// <param name="comments">文件命名</param>
        /// <param name="file">文件路径 file = D:/1.zip</param>
        private void startSendFile(String comments, String file)
        {
            if (File.Exists(file))
            {
                try
                {
                    bool uploadSuccess = true;
                    using (FileStream theFileStream = new FileStream(file,
                                                              FileMode.Open, FileAccess.Read))
                    {
                        mAEDataToSendTotalLen = theFileStream.Length;
                        mAEDataSendLen = 0;
                        //每一批上传最大长度达不到，自动停止上传
                        long bufferMaxLen = 1024 * 1024 * 40;
                        long index = 0;
                        //每次上传40M的大小，不断循环，直到把音频文件传完
                        do
                        {
                            // Chunks are at most 40 MiB (41943040 bytes), so a 100 MiB zip goes
                            // out as 40, 40 and 20 MiB posts. A zero-length zip still makes one
                            // post with an empty buffer.
                            long curLen = theFileStream.Length - index > bufferMaxLen ? bufferMaxLen : theFileStream.Length - index;
                            byte[] dataBuffer = new Byte[curLen];
                            theFileStream.Read(dataBuffer, 0, dataBuffer.Length);

                            // Each chunk is its own POST carrying the same comments value.
                            HttpResponse resp = startSendCommands(comments, dataBuffer);
                            // The first failed chunk ends the upload with failure code -1 and
                            // leaves the folder in place.
                            if (resp == null || !resp.isSuccess())
                            {
                                mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                                uploadSuccess = false;
                                break;
                            }
                            index += curLen;
                        } while (index < mAEDataToSendTotalLen);
                    }
                    
                    if(uploadSuccess)
                    {
                        // Deletes the whole source folder, zip included; the success callback
                        // comes from AeDataUploadLength, not from here.
                        Directory.Delete(mAEDataPath, true);
                    }
                }
                catch (Exception e)
                {
                    log.Info("upload audio diagnosis exception:" + e);
                    // Success is reported once every byte is sent, so only a shorter upload is
                    // reported as failed here.
                    if (mAEDataSendLen < mAEDataToSendTotalLen)
                    {
                        mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                    }
                }
            }
            else
            {
                mCallbacks.onLogUploadResult(mCurLogType, false, -1);
            }
        }

        /// <summary>
        /// aelog上传进度  8%==aeLogUploadLength(100)
        /// </summary>
        private void AeDataUploadLength(long length)
        {
            // length is added up as newly sent bytes. Multiplying by 100 before dividing keeps
            // small fractions from rounding to 0; for example, 40 MiB of 100 MiB gives 40.
            mAEDataSendLen += length;
            mCallbacks.onLogUploadProgress(mCurLogType, (int)(mAEDataSendLen * 100 / mAEDataToSendTotalLen));
            // Success is reported here, once the sum reaches the file length, rather than by
            // startSendFile.
            if (mAEDataSendLen >= mAEDataToSendTotalLen)
            {
                mCallbacks.onLogUploadResult(mCurLogType, true, 200);
            }
        }

        /// <summary>
        /// 上传音频log文件
        /// </summary>
        private HttpResponse startSendCommands(String comments, byte[] dataBuffer)
        {
            // Builds the URL as the zip upload does but always uses the _feedback_ label; the
            // response goes back to startSendFile, and AeDataUploadLength is passed as the
            // progress callback.
            String stringUrl = mRestAPI.getLogUploadServerUri().ToString();
            string commentType = STR_CLIENT_TYPE + "_feedback_" + VersionUtil.getSoftwareVersion() + "_" + comments;
            stringUrl += "&comments=" + Uri.EscapeDataString(commentType);

            log.Info("<--audio diagnosis upload--> urlWithData:" + stringUrl);
            HttpPost httpPost = new HttpPost(ResourceHelper.CreateUri(stringUrl));
            httpPost.setData(dataBuffer);
            return HttpConnector.sendExecute(httpPost, 120, AeDataUploadLength);
        }
    }

}
