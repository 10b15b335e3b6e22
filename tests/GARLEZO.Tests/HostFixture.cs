/*
 * Starts one HTTP host shared by every test class in the Host collection, and blocks until that
 * host answers so tests can post at once; xUnit disposes it after the collection finishes.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using GARLEZO.Core;
using GARLEZO.IService;
using GARLEZO.Service;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// 整个测试程序集共用的Http服务端,监听App.config里KXServiceUrl的地址
    /// </summary>
    public class HostFixture : IDisposable
    {
        public static readonly string Url = ConfigurationManager.AppSettings["KXServiceUrl"];

        public KXHttpHost Host { get; private set; }

        public HostFixture()
        {
            var mgr = new KXInstanceMgr();
            mgr.AddService<IUserService>(() => new UserService());
            Host = new KXHttpHost(mgr, Url);
            Host.Start();
            WaitForAnswer(Url);
        }

        /// <summary>
        /// Start等待3秒后才监听,轮询直到url上的服务端应答
        /// </summary>
        public static void WaitForAnswer(string url)
        {
            // Each attempt posts an empty body, and any decoded answer ends the wait, even an
            // error one. A WebException is swallowed while i is below 100 and rethrown after that,
            // so there are at most 101 attempts and about 30 seconds of sleeping.
            for (var i = 0; ; i++)
            {
                try
                {
                    Post("", url);
                    return;
                }
                catch (WebException) when (i < 100)
                {
                    Thread.Sleep(300);
                }
            }
        }

        /// <summary>
        /// 把原始数据POST到服务端(默认KXServiceUrl),返回应答的KXEchangeInfo
        /// </summary>
        public static KXEchangeInfo Post(string body, string url = null)
        {
            using (var client = new WebClient())
            {
                // UploadData sends a POST. A null url falls back to the shared Url, and the reply
                // is decoded as UTF-8 before it is deserialized.
                byte[] response = client.UploadData(url ?? Url, Encoding.UTF8.GetBytes(body));
                return Serializator.Deserialize<KXEchangeInfo>(Encoding.UTF8.GetString(response));
            }
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>
    /// The name Host binds this fixture to every class marked Collection("Host").
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
