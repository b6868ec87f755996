using System;
using System.Collections.Generic;
using System.Threading;
using VellaLix.Utils.Common;
using Xunit;

namespace VellaLix.Tests
{
    public class CommonUtilsTests
    {
        private readonly List<string> mRan = new List<string>();

        private void second()
        {
            lock (mRan) mRan.Add("second");
        }

        [Fact]
        public void RunsPostedActionsInOrderAndDelayedOnesLater()
        {
            var handler = new Handler("TestThread");
            handler.postActionDelay(() => { lock (mRan) mRan.Add("delayed"); }, 300);
            handler.postAction(() => { lock (mRan) mRan.Add("first"); });
            handler.postAction(second);
            handler.sendAction(() => { lock (mRan) mRan.Add("sent"); });
            lock (mRan) Assert.Equal(new[] { "first", "second", "sent" }, mRan);
            Thread.Sleep(600);
            lock (mRan) Assert.Equal("delayed", mRan[3]);
            handler.shutdown();
            handler.postAction(second);
        }

        [Fact]
        public void RemovedActionNeverRuns()
        {
            var handler = new Handler("TestThread");
            handler.postActionDelay(second, 200);
            handler.postAction(() => Thread.Sleep(100));
            handler.postAction(second);
            handler.removeAction(second);
            Thread.Sleep(400);
            handler.sendAction(() => { });
            lock (mRan) Assert.Empty(mRan);
            handler.shutdown();
        }

        [Fact]
        public void JsonUtilGivesNullForMalformedJson()
        {
            Assert.Null(JsonUtil.toObject("{\"id\":", typeof(Service.Types.DBProxyInfo)));
            var info = (Service.Types.DBProxyInfo)JsonUtil.toObject(new Service.Types.DBProxyInfo().ToString(), typeof(Service.Types.DBProxyInfo));
            Assert.Equal(-1, info.port);
        }
    }
}
