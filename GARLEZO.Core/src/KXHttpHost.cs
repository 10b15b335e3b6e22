/*
 * Runs an HttpListener endpoint that reads each posted XML body, passes it to KXInvokeServerHandle
 * to call a service registered in the KXInstanceMgr, and writes the resulting KXEchangeInfo back
 * as XML. Start queues one pool work item that waits three seconds and then runs the accept loop,
 * and each accepted request is handled on a separate pool work item. The accept loop and Stop
 * share the Enable flag and the _listener field: Stop clears the flag and closes the listener, so
 * the blocked GetContext fails and the loop exits without restarting. If the loop fails for any
 * other reason while still enabled, it waits five seconds and queues itself again.
 */
using System;
using System.Net;
using System.Threading;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Web;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Configuration;


namespace GARLEZO.Core
{
    /// <summary>
    /// Http服务端:实现Http连接侦听并处理Http请求;Http监听线程始终在后台执行;当请求激增时采用线程池方式;
    /// 测试说明:
    /// 使用ab.exe或web.exe作为测试工具
    /// 以Apache版本ab为例进行测试:测试命令:ab -c 10 -n 500 -p ab.txt http://127.0.0.1:5555/receive
    ///ab是一个性能测试工具测试还包含有很多参数，具体意思如下
    ///-n 在测试会话中所执行的请求个数（本例子中进行500次请求）
    ///-c 一次产生的请求个数（本次测试一次产生10个请求）在本机进行测试的时候一次产生的请求数量不能过大，
    ///过大会使本机网卡负担过重无法同时产生如此大量的网络请求，应将-c的数值设小一点。
    ///注意：有的ab会限制-c 的数量必须是-n的因子
    ///-p POST数据所使用的文件，本例中写的是问启信息
    ///-T POST数据所使用的Content-type头信息，也就是-p指定的提交内容类别
    /// </summary>
    public class KXHttpHost : IDisposable
    {
        /// <summary>
        /// 接收http数据的处理事件
        /// </summary> 
        public event EventHandler<ReceiveEventArgs> ReceiveHttpDataHandler;

        /// <summary>
        /// Http请求服务地址以及端口(形如:http://ip:port/);:http://localhost:5000/,本机已配置好的
        /// </summary>
        private string _hostUrl;
        /// <summary>
        /// The value is added to HttpListener.Prefixes, which requires a trailing '/'. It is read
        /// each time the accept loop starts, so a change takes effect only when the loop restarts.
        /// </summary>
        public string HttpUrl
        {
            get
            {
                return _hostUrl;
            }
            set
            {
                _hostUrl = value;
            }
        }

        #region Private 字段

        /// <summary>
        /// 更新https服务器处理http请求的状态，由调用端更改
        /// False:退出Http服务监听了;True：保持Http服务监听
        /// </summary>
        private bool Enable = false;
        /// <summary>
        /// Only keeps Start from queuing a second accept loop; Stop resets it so that Start can run
        /// again.
        /// </summary>
        private bool IsRuning = false;

        /// <summary>
        /// 服务实例管理对象
        /// </summary>
        private KXInstanceMgr _InstanceMgr = null;

        /// <summary>
        /// 当前的Http监听对象,Stop时关闭它以退出阻塞的GetContext并释放端口
        /// </summary>
        private HttpListener _listener = null;

        #endregion

        /// <summary>
        /// The same manager is handed to a new KXInvokeServerHandle on every request, so services
        /// registered at any time are visible; a name not yet registered makes that request answer
        /// Code -1.
        /// </summary>
        public KXHttpHost(KXInstanceMgr mgr, string httpUrl)
        {
            _InstanceMgr = mgr;
            HttpUrl = httpUrl;


        }

        #region Public 方法      
        /// <summary>
        /// 启动Http服务监听线程;启动Http服务
        /// </summary>
        public void Start()
        {
            if (IsRuning) return;

            //提高并发连接数上限
            ServicePointManager.DefaultConnectionLimit = 512;

            // Both flags are set before the work item is queued. If Stop runs during the delay,
            // the loop still opens the listener, finds Enable false, disposes the listener and
            // does not retry. The connection limit set above is process-wide and applies to
            // outbound HTTP connections such as the WebClient calls in KXInvokeClientHandle.
            IsRuning = true;
            Enable = true;

            ThreadPool.QueueUserWorkItem((o) =>
            {
                System.Threading.Thread.Sleep(3000);
                HandleHttpRequest();
                             
            });
        }

        #endregion

        #region 监听与响应
        /// <summary>
        /// 监听连接与处理连接是分开的
        /// 监听后在子线程上处理连接
         /// </summary>
        private void HandleHttpRequest()
        {
            Console.WriteLine("进入Http服务线程:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
            // Records which listener this pass created, so the finally block can tell whether Stop
            // has since replaced _listener with null.
            HttpListener current = null;
            try
            {
                // The listener is stored in the shared field before Start so that Stop can close
                // it; the using disposes it whether the loop ends or throws.
                using (HttpListener httpListener = current = _listener = new HttpListener())
                {
                    httpListener.Prefixes.Add(HttpUrl);//添加监听 地址和端口
                    httpListener.Start();//开启监听
                    Console.WriteLine("开始监听");


                     // Enable is checked only between requests. A pass blocked in GetContext
                     // leaves only when a request arrives or when Stop closes the listener, which
                     // makes GetContext throw into the catch below.
                     while (Enable)
                    {
                        HttpListenerContext context = httpListener.GetContext();//获取http服务响应的上下文
                        // context is declared inside the loop, so each work item captures its own
                        // request. Handling is not awaited, and many requests can be in progress
                        // at once.
                        ThreadPool.QueueUserWorkItem((o) =>
                        {
                            HandleRequest(context);
                        });

                        // Each iteration accepts one context and then sleeps 500 ms, so the loop
                        // accepts at most about two requests per second; further connections wait
                        // in the listener.
                        Thread.Sleep(500); //睡500毫秒 是查询状态 是否设置http服务退出
                    }
                    
                }//捕获错误
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Retry rule. For example, if Prefixes.Add or Start throws, Enable is still true
                // and _listener still equals current, so the thread sleeps five seconds and queues
                // a fresh pass; this repeats while enabled. After Stop, Enable is false and
                // _listener is null, so no retry happens.
                if (Enable && _listener == current)//已被Stop关闭的监听不再重试
                {
                    System.Threading.Thread.Sleep(5000);
                    ThreadPool.QueueUserWorkItem((o) =>
                    { HandleHttpRequest(); });
                }
                Console.WriteLine("再次进入http服务线程:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
            }

        }
        #endregion

        #region 服务处理与响应
        /// <summary>
        /// 处理Http请求
        /// </summary>
        /// <param name="context"></param>
        private void HandleRequest(HttpListenerContext context)
        {
            // Becomes the XML exchange on success, or the exception text if something outside the
            // inner try fails. In that case the client receives plain text, not XML.
            string responseString = "";           
            try
            {
                HttpListenerRequest request = context.Request;
                //读取网络请求主体数据
                string postData = new StreamReader(request.InputStream).ReadToEnd();
                string query = request.Url.Query;
                LogInfo("收到请求[" + DateTime.Now + "]:" + postData+","+query);
               

                // This default object is replaced by Handle4Server's result (Code 0) only on
                // success. On failure the catch marks it Code -1 and carries the message, with its
                // other fields left unset.
                KXEchangeInfo exchangeInfo = new KXEchangeInfo { Code = 1 };
                //解析网络请求查询参数
                NameValueCollection reqParams = HttpUtility.ParseQueryString(query, Encoding.UTF8);
                string m = reqParams["m"];// 执行方法

                string clientIP = KXHttpHost.GetClientIP(request);//获取客户端IP地址
                Console.WriteLine(string.Format("收到[{1}]:{0}的请求...", clientIP, DateTime.Now));

                string tagIP = reqParams["tagIp"];
                try
                {
                    // An empty or whitespace body goes through the catch below and is answered as
                    // Code -1 with this message.
                    if (string.IsNullOrWhiteSpace(postData))
                    {
                        throw new Exception("未发现可序列化Xml数据");
                    }

                    KXInvokeServerHandle svrHandle = new KXInvokeServerHandle(_InstanceMgr);
                    exchangeInfo = svrHandle.Handle4Server(postData);
                }
                catch (Exception ex)
                {
                    exchangeInfo.Code = -1;
                    exchangeInfo.Msg = ex.Message;
                    // MethodInfo.Invoke wraps a service's exception in TargetInvocationException.
                    // Taking the inner message reports the service's own error; only one level is
                    // unwrapped.
                    if (ex.InnerException != null)
                    {
                        exchangeInfo.Msg = ex.InnerException.Message;
                    }
                }

                // Raised on the pool thread that handles the request, possibly at the same time as
                // other requests. If a subscriber throws, the outer catch makes the response that
                // exception's text.
                if (ReceiveHttpDataHandler != null)
                {
                    ReceiveHttpDataHandler(this, new ReceiveEventArgs(exchangeInfo.Code, postData));
                }

                responseString = ToXml(exchangeInfo);

            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.Message);
                responseString = ee.Message;
            }
            finally
            {
                try
                {
                    // Runs even after the outer catch, so every accepted request gets a reply, and
                    // errors while writing are ignored. ContentLength64 is the UTF-8 byte count,
                    // which matches what the StreamWriter below writes, because
                    // StreamWriter(Stream) uses UTF-8 without a byte order mark.
                    HttpListenerResponse response = context.Response;
                    //注意：应答字符集要和网页的字符集相一致，否则会出现乱码
                    response.ContentLength64 = System.Text.Encoding.UTF8.GetByteCount(responseString);

                    response.ContentType = "text/html; Charset=UTF-8";

                    // 对网络客户端请求进行响应
                    using (System.IO.Stream output = response.OutputStream)
                    {
                        // Disposing the writer closes the output stream, which completes the
                        // response.
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(output))
                        {
                            sw.Write(responseString);
                            sw.Flush();
                        }
                    }
                }
                catch { }
            }

        }

        #endregion


        /// <summary>
        /// Enable is cleared and _listener is nulled before Close, so the accept loop that fails in
        /// GetContext sees both and does not queue a retry. With no listener open, only the flags
        /// change.
        /// </summary>
        public void Stop()
        {
            Enable = false; //标志设置下，http服务线程会自动退出
            IsRuning = false;
            HttpListener listener = _listener;
            _listener = null;
            if (listener != null)
            {
                listener.Close(); //关闭监听,阻塞在GetContext上的http服务线程随即退出
            }
        }
        #region IDisposable Members

      
        /// <summary>
        /// Makes repeated Dispose calls run Stop at most once.
        /// </summary>
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// There is no finalizer, so only the disposing path does work. Exceptions from Stop are
        /// ignored.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                if (disposing)
                {
                    try
                    {
                        Stop();
                    }
                    catch { }

                }

                disposed = true;
            }
        }

        #endregion

        #region 公共 辅助方法
        /// <summary>
        /// 日志输出的方法,目前全部是输出到控制台上
        /// </summary>
        /// <param name="msg"></param>
        public static void LogInfo(string msg)
        {
            // b ends true only when the setting exists, parses as a boolean and is true. A missing
            // key, "1" or "yes" all suppress output.
            bool b;
            //实现如果AppSetting里设置了ShowHttpHandleInfo为true时才打印消息
            b = bool.TryParse(ConfigurationManager.AppSettings["ShowHttpHandleInfo"], out  b) && b;
            if (b)
            {
                Console.WriteLine(msg);
            }
        }

        /// <summary>
        /// 序列化对象为Xml字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToXml(object obj)
        {
            // Uses the object's runtime type, so the reply's root element is KXEchangeInfo.
            return Serializator.Serialize(obj);
        }

        /// <summary>
        /// 获取请求的客户端的IP地址
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string GetClientIP(HttpListenerRequest request)
        {
            string ip = request.UserHostAddress;

            return ip;
        }
        /// <summary>
        /// 转换object为支持的目标类型
        /// <remarks>尽可能的进行目标类型的转换，但不抛出异常</remarks>
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="v">转换前的源值</param>
        /// <param name="dValue">转换失败时将提供此值,有时目标值需要有默认值</param>
        /// <returns></returns>
        public static T TryParser<T>(Object v, T dValue)
        {
            if (v == null)
            {
                return dValue;
            }
            T t;
            t = default(T);
            try
            {
                // default(T) is null only for reference types and Nullable<T>, which go through
                // the TypeDescriptor converter, for example int? from "5". Other value types use
                // Convert.ChangeType. Any conversion exception yields dValue:
                // TryParser<int>("abc", 7) returns 7.
                if (t == null)
                {
                    var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                    t = (T)converter.ConvertFrom(v);
                }
                else
                {
                    t = (T)Convert.ChangeType(v, typeof(T));
                }
            }
            catch
            {
                t = dValue;
            }

            return t;
        }

        /// <summary>
        /// 转换object为支持的目标类型
        /// <remarks>尽可能的进行目标类型的转换，但不抛出异常</remarks>
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="v">转换前的源值</param>
        /// <param name="dValue">转换失败时将提供此值,有时目标值需要有默认值</param>
        /// <returns></returns>
        public static T TryParser<T>(string v, T dValue)
        {
            // A string argument binds to this overload. An empty string also returns dValue, while
            // whitespace still goes through conversion.
            if (string.IsNullOrEmpty(v))
            {
                return dValue;
            }
            T t;
            t = default(T);
            try
            {
                if (t == null)
                {
                    var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                    t = (T)converter.ConvertFrom(v);
                }
                else
                {
                    t = (T)Convert.ChangeType(v, typeof(T));
                }
            }
            catch
            {
                t = dValue;
            }

            return t;
        }

        #endregion


    }
}
