using System.Collections.Generic;
using GARLEZO.EFModel;

namespace GARLEZO.IService
{
    /// <summary>
    /// 用户服务接口(以接口全名注册与调用)
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// 获取用户列表
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        GetUserResponse GetList(GetUserRequest request);

        /// <summary>
        /// 根据用户Id获取姓名
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <returns></returns>
        string GetNameById(int userId);

        /// <summary>
        /// 通知用户列表
        /// </summary>
        /// <param name="userList">用户列表</param>
        /// <returns></returns>
        List<User> Notify(List<User> userList);
    }
}
