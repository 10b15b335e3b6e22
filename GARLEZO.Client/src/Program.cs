/*
 * Runs one client round trip against the remote IUserService: a proxy from KXInvokeFactory lists
 * users, filtered by the first command-line argument when there is one, looks up the first user's
 * name by Id, then passes the whole list to Notify.
 */
using System;
using System.Collections.Generic;
using GARLEZO.Core;
using GARLEZO.EFModel;
using GARLEZO.IService;

namespace GARLEZO.Client
{
    /// <summary>
    /// 客户端示例:经由代理调用服务端的IUserService
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            IUserService service = KXInvokeFactory.Fetch<IUserService>();
            try
            {
                GetUserResponse response = service.GetList(new GetUserRequest { Name = args.Length > 0 ? args[0] : null });
                // An empty list makes this indexer throw ArgumentOutOfRangeException, which the
                // catch below turns into exit code 1.
                User first = response.UserList[0];
                User last = response.UserList[response.UserList.Count - 1];
                Console.WriteLine("GetList:" + response.UserList.Count + "个用户," + first.Id + " " + first.Name + " … " + last.Id + " " + last.Name);

                // Id is a long and is narrowed to int because GetNameById takes an int.
                Console.WriteLine("GetNameById(" + first.Id + "):" + service.GetNameById((int)first.Id));

                List<User> notified = service.Notify(response.UserList);
                Console.WriteLine("Notify:" + notified.Count + "个用户");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            return 0;
        }
    }
}
