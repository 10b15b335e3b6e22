/*
 * Event data for KXHttpHost.ReceiveHttpDataHandler: Code is the exchange's result code (0 or -1 as
 * set in HandleRequest), and Text is the raw posted body.
 */
namespace GARLEZO.Core
{
    /// <summary>
    /// 事件的参数类
    /// </summary>
    public class ReceiveEventArgs : System.EventArgs
    {
        private int _code;

        public int Code
        {
            get { return _code; }
            set { _code = value; }
        }

        private string _text;

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public ReceiveEventArgs(int code, string text) : base()
        {
            Code = code;
            Text = text;
        }


    }
}
