/*
 * KXInvokeFactory.Fetch<T> creates a RealProxy for T and returns its transparent proxy; RealProxy
 * requires T to be an interface or a MarshalByRefObject type. Every call through the proxy reaches
 * Invoke, which parses the call and makes the HTTP round trip through the one KXInvokeClientHandle
 * kept per proxy.
 */
using System;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;

namespace GARLEZO.Core
{
    /// <summary>
    /// 远程服务调用代理组件
    /// </summary> 
    public class KXInvokeProxy : RealProxy
    {
        private KXInvokeClientHandle _Handler;

        public KXInvokeProxy(Type type) : base(type)
        {

            _Handler = new KXInvokeClientHandle();

        }

        /// <summary>
        /// 远程调用服务方法
        /// </summary>
        /// <param name="msg">表示对该调用的进站(Server上)/远程方法调用代码的内部表示形式</param>
        /// <returns></returns>
        public override IMessage Invoke(IMessage msg)
        {
            this.PreProceede(msg);
            var call = (IMethodCallMessage)msg;  //获取远程方法调用信息

            //调用服务方法(远程调用服务端方法的主体)
            KXInvokeEntity resulte = _Handler.Handle4Client(KXInvokeEntity.Parse(call));


            this.PostProceede(msg);

            // OutModel becomes the call's return value, with no out arguments. Exceptions from
            // Handle4Client are not caught here, so they reach the code calling the proxied method
            // and PostProceede is skipped.
            return new ReturnMessage(resulte.OutModel, new object[] { }, 0, null, call);
        }

        /// <summary>
        /// 方法执行前
        /// </summary>
        /// <param name="msg">IMessage</param>
        public void PreProceede(IMessage msg)
        {
            Console.WriteLine("方法执行前");
        }

        /// <summary>
        /// 方法执行后
        /// </summary>
        /// <param name="msg">IMessage</param>
        public void PostProceede(IMessage msg)
        {
            Console.WriteLine("方法执行后");
        }
    }

    /// <summary>
    /// 生产代理组件的工厂方法
    /// </summary>
    public class KXInvokeFactory
    {
        public static T Fetch<T>() where T : class
        {
            KXInvokeProxy p = new KXInvokeProxy(typeof(T));
            // The as cast yields null instead of throwing if the proxy cannot be cast to T.
            return p.GetTransparentProxy() as T;
        }
    }
}
