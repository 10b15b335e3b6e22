/*
 * Carries one proxied call: Parse fills it from the remoting message, and KXInvokeClientHandle
 * copies its names into the exchange and stores the reply in OutModel.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace GARLEZO.Core
{
    /// <summary>
    /// 服务调用的请求类
    /// </summary>
    public class KXInvokeEntity
    {
        public string MethodName { get; set; }
        public string InterfaceName { get; set; }
        /// <summary>
        /// 输出类型（输出参数一般是一个）
        /// </summary>
        public string OutModelType { get; set; }
        /// <summary>
        /// 输入类型（输入参数只有一个）
        /// </summary>
        public string InModelType { get; set; }

        public Assembly InModelAssembly { get; set; }
        /// <summary>
        /// 输入参数
        /// </summary>
        public object InModel { get; set; }
        /// <summary>
        /// 输出参数
        /// </summary>
        public object OutModel { get; set; }

        public Type OutType { get; set; }


        public static KXInvokeEntity Parse(IMethodCallMessage msg)
        {
            KXInvokeEntity entity = new KXInvokeEntity();

            var method = msg.MethodBase as MethodInfo;//反射获取方法信息
            entity.MethodName = msg.MethodName;//获取方法名
            // The message's TypeName is assembly-qualified. With throwOnError true, a name that
            // cannot be resolved throws. The FullName kept here must match a key in KXInstanceMgr.
            entity.InterfaceName = Type.GetType(msg.TypeName, true, true).FullName;

            //获取输入参数
            if (msg.InArgs.Length <= 0 || msg.InArgs.Length > 1)
                throw new Exception("必需且只有一个输入参数!");
            // Exactly one argument is accepted. InModelType records the argument's runtime type,
            // so a derived object is sent under its own name, and a null argument throws at
            // GetType.
            entity.InModel = msg.InArgs[0];
            entity.InModelType = entity.InModel.GetType().FullName;
            entity.InModelAssembly = entity.InModel.GetType().Assembly;

            //获取输出类型
            entity.OutModelType = method.ReturnType.FullName;
            // The declared return type, later used to deserialize the reply payload.
            entity.OutType = method.ReturnType;

            return entity;
        }

    }
}
