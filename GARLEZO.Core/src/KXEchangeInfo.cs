using System;

namespace GARLEZO.Core
{
    /// <summary>
    /// 请求接收,GARLEZO.Core.KXEchangeInfo类型数据的类，主要用于KX.Core跨应用域传输数据
    /// </summary>
    public class KXEchangeInfo
    {
        /// <summary>
        /// Code=0标识成功; Code=1反馈客户端错误（如参数不符等）;-1反馈服务端错误（如服务端未检测到XML数据）
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Text that accompanies Code; it is set independently of Code.
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// 接口的惯例全名（如KX.Core.IKXService）
        /// </summary>
        public string InterfaceName { get; set; }

        /// <summary>
        /// 方法名称（如ProcessOrder）
        /// </summary>
        public string MethodName { get; set; }
        /// <summary>
        /// 输入参数的类型名称（如KX.Core.Processor.Entities.MO.KxxOrder）
        /// </summary>
        public string InModelType { get; set; }
        /// <summary>
        /// 输出参数的类型名称（如KX.Core.Processor.Entities.MO.KxxNotifyOrderInfo）
        /// </summary>
        public string OutModelType { get; set; }
        /// <summary>
        /// 输入参数的类型程序集(如KX.Core.Processor.Entities.MO.KxxOrder)
        /// </summary>
        public string InModelAssemblyName { get; set; }

        /// <summary>
        /// The payload travels as a string, so the input or output model must be converted to and
        /// from text on each side.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// This is a string property, so inside this class the name Guid refers to it, and
        /// System.Guid must be written in full.
        /// </summary>
        public string Guid { get; set; }


    }
}
