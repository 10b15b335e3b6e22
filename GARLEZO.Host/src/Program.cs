/*
 * Hosts the service over HTTP. It registers a factory that builds a UserService for IUserService,
 * then serves on the app config's KXServiceUrl until Enter is pressed.
 */
using System;
using System.Configuration;
using GARLEZO.Core;
using GARLEZO.IService;
using GARLEZO.Service;

namespace GARLEZO.Host
{
    /// <summary>
    /// 后端的启动程序:注册服务并启动Http服务,按回车键停止
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string url = ConfigurationManager.AppSettings["KXServiceUrl"];

            KXInstanceMgr mgr = new KXInstanceMgr();
            mgr.AddService<IUserService>(() => new UserService());

            using (KXHttpHost host = new KXHttpHost(mgr, url))
            {
                host.Start();
                Console.WriteLine("服务已启动:" + url + " (按回车键停止)");
                Console.ReadLine();
            }
            Console.WriteLine("服务已停止");
        }
    }
}
