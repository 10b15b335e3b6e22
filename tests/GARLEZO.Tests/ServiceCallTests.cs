/*
 * Calls the shared host through a KXInvokeFactory proxy, so each assertion covers client
 * serialization, the HTTP exchange and UserService together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARLEZO.Core;
using GARLEZO.EFModel;
using GARLEZO.IService;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// 经由客户端代理调用服务端的UserService
    /// </summary>
    [Collection("Host")]
    public class ServiceCallTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test fetches its own proxy.
        /// </summary>
        private readonly IUserService _service = KXInvokeFactory.Fetch<IUserService>();

        [Fact]
        public void GetList_ReturnsHundredUsers_AndRefusesLaoWang()
        {
            GetUserResponse response = _service.GetList(new GetUserRequest { Name = "张三" });
            Assert.Equal("System", response.AddEmpNo);
            Assert.Equal(Enumerable.Range(1, 100).Select(i => (long)i), response.UserList.Select(u => u.Id));

            // An exception thrown on the server reaches the caller as an exception with the same
            // message.
            Exception ex = Assert.ThrowsAny<Exception>(() => _service.GetList(new GetUserRequest { Name = "老王" }));
            Assert.Equal("隔壁老王不行", ex.Message);
        }

        [Fact]
        public void GetNameById_AndNotify_ComeBack()
        {
            Assert.Equal("不是老王", _service.GetNameById(7));

            var sent = new List<User> { new User { Id = 3, Name = "张三" }, new User { Id = 4, Name = "李四" } };
            List<User> back = _service.Notify(sent);
            // Each returned user's Id and Name are joined into one string, so the check covers
            // both fields and their order.
            Assert.Equal(new[] { "3张三", "4李四" }, back.Select(u => u.Id + u.Name));
        }
    }
}
