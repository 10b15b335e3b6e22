/*
 * Posts hand-built Xml to the shared host and checks the error answers, the receive event and the
 * static helpers LogInfo and TryParser. It also runs a private host to test stop and restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using GARLEZO.Core;
using GARLEZO.IService;
using GARLEZO.Service;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// 以原始Xml请求服务端,以及KXHttpHost的辅助方法
    /// </summary>
    [Collection("Host")]
    public class HostTests
    {
        private readonly HostFixture _fixture;

        public HostTests(HostFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Wraps the int 5 as the call data, so the envelope is well formed and only the interface
        /// and method names vary between tests.
        /// </summary>
        private static string Exchange(string interfaceName, string methodName)
        {
            return Serializator.Serialize(new KXEchangeInfo
            {
                InterfaceName = interfaceName,
                MethodName = methodName,
                InModelType = typeof(int).FullName,
                Data = Serializator.Serialize(5),
            });
        }

        [Fact]
        public void ErrorAnswers_HaveCodeMinusOneAndMessage()
        {
            // An empty body cannot be deserialized. The host still returns a decoded answer with
            // Code -1 instead of an HTTP error.
            KXEchangeInfo empty = HostFixture.Post("");
            Assert.Equal(-1, empty.Code);
            Assert.Equal("未发现可序列化Xml数据", empty.Msg);

            KXEchangeInfo unregistered = HostFixture.Post(Exchange("GARLEZO.IService.INoService", "GetNameById"));
            Assert.Equal(-1, unregistered.Code);
            Assert.Equal("类型:GARLEZO.IService.INoService未注册", unregistered.Msg);

            KXEchangeInfo missing = HostFixture.Post(Exchange(typeof(IUserService).FullName, "Delete"));
            Assert.Equal(-1, missing.Code);
            Assert.Equal("类型GARLEZO.IService.IUserService上未找到的方法Delete定义!", missing.Msg);
        }

        [Fact]
        public void Stop_ReleasesThePort_AndStartServesAgain()
        {
            const string url = "http://127.0.0.1:5612/";
            // Builds a private host, so calling Stop here leaves the shared fixture's host
            // running.
            var mgr = new KXInstanceMgr();
            mgr.AddService<IUserService>(() => new UserService());
            using (var host = new KXHttpHost(mgr, url))
            {
                host.Start();
                HostFixture.WaitForAnswer(url);
                host.Stop();
                // Claiming the same prefix with a fresh HttpListener succeeds only if Stop
                // released it. Disposing the listener frees the prefix again before the restart.
                using (var listener = new HttpListener())
                {
                    listener.Prefixes.Add(url);
                    listener.Start();
                }

                host.Start();
                HostFixture.WaitForAnswer(url);
                // An empty body answered with Code -1 shows that the restarted host is serving
                // requests.
                Assert.Equal(-1, HostFixture.Post("", url).Code);
            }
        }

        [Fact]
        public void ReceiveHttpDataHandler_HearsEachRequest()
        {
            var heard = new List<ReceiveEventArgs>();
            // The list is locked both in the handler and when it is read, because the host may
            // raise the event on a thread other than the test's.
            EventHandler<ReceiveEventArgs> handler = (sender, e) => { lock (heard) heard.Add(e); };
            _fixture.Host.ReceiveHttpDataHandler += handler;
            try
            {
                string good = Exchange(typeof(IUserService).FullName, "GetNameById");
                HostFixture.Post(good);
                HostFixture.Post("");
                lock (heard)
                {
                    // Codes arrive in posting order: 0 for the good call, then -1 for the empty
                    // body. Text carries the raw request body.
                    Assert.Equal(new[] { 0, -1 }, heard.Select(e => e.Code));
                    Assert.Equal(good, heard[0].Text);
                }
            }
            finally
            {
                // Unsubscribing stops later tests on the shared host from adding to this list.
                _fixture.Host.ReceiveHttpDataHandler -= handler;
            }
        }

        [Fact]
        public void LogInfo_WritesTheMessage_WhenShowHttpHandleInfoIsTrue()
        {
            TextWriter original = Console.Out;
            var writer = new StringWriter();
            // Console output is captured in a StringWriter, and the finally block restores it so
            // later tests write to the real console.
            Console.SetOut(writer);
            try
            {
                KXHttpHost.LogInfo("收到请求[测试]");
            }
            finally
            {
                Console.SetOut(original);
            }
            Assert.Contains("收到请求[测试]", writer.ToString());
        }

        [Fact]
        public void TryParser_ConvertsOrFallsBackToDefault()
        {
            // A parsable string yields its value, and an unparsable one yields the given default.
            Assert.Equal(12, KXHttpHost.TryParser("12", 5));
            Assert.Equal(5, KXHttpHost.TryParser("abc", 5));
        }
    }
}
