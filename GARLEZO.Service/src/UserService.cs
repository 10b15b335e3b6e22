/*
 * Serves user data from fixed values: GetList generates 100 users unless one name is rejected,
 * GetNameById ignores its id, and Notify returns its argument.
 */
using System;

namespace GARLEZO.Service
{
    public class UserService:IService.IUserService
    {
        public EFModel.GetUserResponse GetList(EFModel.GetUserRequest request)
        {
            // This exact name throws rather than returning a response.
            if(request.Name=="老王")
            {
                throw new Exception("隔壁老王不行");
            }

            var result = new EFModel.GetUserResponse();
            result.AddEmpNo = "System";
            result.AddTime = DateTime.Now;

            // Ids run 1 to 100; names append i to name1, so i=0 gives name10.
            for (var i = 0; i < 100; i++)
            {
                result.UserList.Add(new EFModel.User
                {
                    Id = 1 + i,
                    Name = "name1" + i,
                    PassWord = "123",
                });
            }

            return result;
        }

        public string GetNameById(int userId)
        {
            return "不是老王";
        }

        public System.Collections.Generic.List<EFModel.User> Notify(System.Collections.Generic.List<EFModel.User> userList)
        {
            return userList;
        }
    }
}
