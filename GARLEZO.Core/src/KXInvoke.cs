/*
 * Holds both ends of a remote call. KXInvokeClientHandle packs a KXInvokeEntity into a
 * KXEchangeInfo, posts it as UTF-8 XML to KXServiceUrl and fills OutModel from the reply.
 * KXInvokeServerHandle, run by KXHttpHost for each request body, reverses this: it deserializes
 * the exchange, fetches the registered instance, finds a one-parameter method by name and input
 * type, invokes it, and returns the same exchange with its Data replaced. Every failure surfaces
 * as an exception.
 */
using System;
using System.Text;
using System.Net;
using System.Configuration;

namespace GARLEZO.Core
{
    /// <summary>
    /// 调用服务端的方法在客户端端处理
    /// </summary>
    public class KXInvokeClientHandle : MarshalByRefObject
    {

        public KXInvokeEntity Handle4Client(KXInvokeEntity callEnt)
        {
            Console.WriteLine("方法执行了!");
            // A missing or blank setting throws before any request is sent.
            string KXServiceUrl = ConfigurationManager.AppSettings["KXServiceUrl"];
            if (string.IsNullOrWhiteSpace(KXServiceUrl))
                throw new Exception("未配置AppSetting的KXServiceUrl节点");

            using (WebClient client = new WebClient())
            {
                KXEchangeInfo exchange = new KXEchangeInfo();
                exchange.Guid = Guid.NewGuid().ToString();
                exchange.InterfaceName = callEnt.InterfaceName;
                exchange.MethodName = callEnt.MethodName;
                exchange.InModelType = callEnt.InModelType;
                exchange.OutModelType = callEnt.OutModelType;
                // InModelAssembly must already be set, which Parse does from the argument's
                // runtime type.
                exchange.InModelAssemblyName = callEnt.InModelAssembly.FullName;
                //序列化输入参数
                exchange.Data = Serializator.Serialize(callEnt.InModel);

                // The argument was serialized above with its runtime type and travels as a string
                // inside this outer XML, so the server can read it with the type named by
                // InModelType.
                string postData = Serializator.Serialize<KXEchangeInfo>(exchange);
                byte[] bytedata = Encoding.UTF8.GetBytes(postData);
                // UploadData with no method given sends a POST; a non-success HTTP status throws
                // WebException.
                byte[] responsedata = client.UploadData(KXServiceUrl, bytedata);

                //接收http响应的数据
                string response = Encoding.UTF8.GetString(responsedata);
                //反序列化输出参数
                KXEchangeInfo outEchange = Serializator.Deserialize<KXEchangeInfo>(response);
                // Only Code 0 means success. A plain-text error body from KXHttpHost already fails
                // in Deserialize above with an XML error.
                if (outEchange.Code != 0)
                    throw new Exception(outEchange.Msg);

                // OutType is the method's declared return type, so the reply payload is read as
                // that type.
                callEnt.OutModel = Serializator.Deserialize(callEnt.OutType, outEchange.Data);
            }

            return callEnt;
        }
    }


    /// <summary>
    /// 调用客户端的方法在服务端端处理
    /// </summary>
    public class KXInvokeServerHandle
    {
        private KXInstanceMgr _InstanceMgr = null;

        public KXInvokeServerHandle(KXInstanceMgr instanceMgr)
        {
            _InstanceMgr = instanceMgr;
        }

        public KXEchangeInfo Handle4Server(string postData)
        {
            // Malformed XML throws here, and KXHttpHost reports it as Code -1.
            KXEchangeInfo reqInfo = Serializator.Deserialize<KXEchangeInfo>(postData);
            //根据接口名称从实例管理对象获取服务实例
            var instance = _InstanceMgr.FetchService(reqInfo.InterfaceName);
            //反射获取响应的方法(仅限注册接口上声明的方法)
            Type contractType = instance.GetType().GetInterface(reqInfo.InterfaceName);
            // GetInterface finds the named interface among those the instance implements. If the
            // registered object is itself the named class, the class serves as the contract.
            // Otherwise contractType stays null and the lookup below fails.
            if (contractType == null && instance.GetType().FullName == reqInfo.InterfaceName)
            {
                contractType = instance.GetType();
            }
            Type inType = null;
            System.Reflection.MethodInfo method = null;
            if (contractType != null)
            {
                // Type.GetMethods on an interface omits methods declared on its base interfaces,
                // so those are searched too. The named type is searched first, and the first match
                // wins.
                var contractTypes = new System.Collections.Generic.List<Type> { contractType };
                contractTypes.AddRange(contractType.GetInterfaces());
                foreach (var declaringType in contractTypes)
                {
                    method = FindContractMethod(declaringType, reqInfo.MethodName, reqInfo.InModelType, out inType);
                    if (method != null)
                    {
                        break;
                    }
                }
            }
            if (method == null)
            {
                throw new Exception(string.Format("类型{0}上未找到的方法{1}定义!", reqInfo.InterfaceName, reqInfo.MethodName));
            }
            // The method comes from the contract type, but Invoke dispatches to the instance's
            // implementation. Exceptions from the service arrive wrapped in
            // TargetInvocationException.
            var inputData = Serializator.Deserialize(inType, reqInfo.Data);
            //反射执行服务方法
            var output = method.Invoke(instance, new object[] { inputData });

            //序列化输出结果
            reqInfo.Data = Serializator.Serialize(output);
            // Data was just replaced by the output serialized with its runtime type; a null return
            // makes that GetType call throw, which KXHttpHost answers as Code -1. The request
            // object itself is returned, so Guid and names echo back.
            reqInfo.Code = 0;

            return reqInfo;
        }

        /// <summary>
        /// Picks the first public method with the given name and exactly one parameter whose type
        /// is, or is assignable from, the type named by inModelType. That name is looked up in the
        /// parameter's assembly. For example, with parameter Order and "X.VipOrder" derived from it
        /// in the same assembly, inType becomes VipOrder. If the derived type lives in another
        /// assembly, the lookup returns null and the candidate is skipped.
        /// </summary>
        private static System.Reflection.MethodInfo FindContractMethod(Type declaringType, string methodName, string inModelType, out Type inType)
        {
            inType = null;
            foreach (var candidate in declaringType.GetMethods())
            {
                if (candidate.Name != methodName) continue;
                var ps = candidate.GetParameters();
                if (ps.Length != 1) continue;
                var paramType = ps[0].ParameterType;
                var resolved = paramType.FullName == inModelType ? paramType : paramType.Assembly.GetType(inModelType);
                if (resolved == null || !paramType.IsAssignableFrom(resolved)) continue;
                inType = resolved;
                return candidate;
            }
            return null;
        }
    }
}
