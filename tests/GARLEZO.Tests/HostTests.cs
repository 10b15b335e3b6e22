using GARLEZO.Core;
using GARLEZO.IService;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// 以原始Xml请求服务端,以及KXHttpHost的辅助方法
    /// </summary>
    [Collection("Host")]
    public class HostTests
    {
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
        public void TryParser_ConvertsOrFallsBackToDefault()
        {
            Assert.Equal(12, KXHttpHost.TryParser("12", 5));
            Assert.Equal(5, KXHttpHost.TryParser("abc", 5));
        }
    }
}
