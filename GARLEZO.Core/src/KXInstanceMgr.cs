/*
 * Maps type full names to factory delegates that KXInvokeServerHandle uses to find the target of
 * each call. FetchService runs the factory on every call, so whether calls share one instance
 * depends on the factory. Registering the same name again replaces the earlier one, and an unknown
 * name throws.
 */
using System;
using System.Collections.Concurrent;

namespace GARLEZO.Core
{
    /// <summary>
    /// 实例管理对象
    /// </summary>
    public class KXInstanceMgr
    {
        public readonly ConcurrentDictionary<string, Func<object>> _ServiceDic = new ConcurrentDictionary<string, Func<object>>();

        public void AddService<T>(Func<object> fetchInstance)
        {
            // Keys must equal the InterfaceName the client sends, which KXInvokeEntity.Parse takes
            // from the interface's FullName.
            AddService(typeof(T).FullName, fetchInstance);
        }
        public void AddService(string interfaceTypeName, Func<object> fetchInstance)
        {
            _ServiceDic[interfaceTypeName] = fetchInstance;
        }

        public object FetchService(string interfaceTypeName)
        {
            if (!_ServiceDic.ContainsKey(interfaceTypeName))
            {
                throw new Exception("类型:" + interfaceTypeName + "未注册");
            }

            return _ServiceDic[interfaceTypeName]();
        }
    }
}
