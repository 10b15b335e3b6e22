using System;
using System.Collections.Generic;

namespace GARLEZO.EFModel
{
    /// <summary>
    /// 用户类
    /// </summary>
   public class User
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string PassWord { get; set; }
    }

    /// <summary>
    /// 获取Model构建详细
    /// </summary>
    public class GetUserResponse
    {
        public GetUserResponse()
        {
            // Starting with an empty list lets callers add users or iterate right away without a
            // null check. Assigning null through the setter can still clear it.
            UserList = new List<User>();
        }
        /// <summary>
        /// 用户列表
        /// </summary>
        public List<User> UserList { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime AddTime { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string AddEmpNo  { get; set; }
    }
    /// <summary>
    /// Unlike GetUserResponse, this class does not create its list, so UserList stays null until a
    /// caller assigns one. Code that reads it must check for null first.
    /// </summary>
    public class GetUserRequest
    {
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 用户列表
        /// </summary>
        public List<User> UserList { get; set; }
    }

   
    
}
