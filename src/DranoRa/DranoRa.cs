/*
 * Runs a Windows service that listens on TCP port 6688 for text messages split on a null
 * character, answers only loopback clients, and hands each command to a new CardReader. The
 * constructor builds the server engine. OnStart attaches the connect, disconnect and message
 * handlers and initializes the engine. OnStop closes all clients, disposes the engine and clears
 * it, so the next OnStart builds a fresh one. Each reply is the CardReader result as text, ending
 * in a null character to match the delimiter the engine splits on.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using StriveEngine;
using StriveEngine.Core;
using StriveEngine.Tcp.Server;
using System.Net;
using DranoRa;
using System.Configuration.Install;
using System.Windows.Forms;

namespace DranoRa
{
    /// <summary>
    /// 身份证阅读器Windows服务. 
    /// </summary>
    public partial class DranoRa : ServiceBase
    {
        /// <summary>
        /// Set by the constructor and by OnStart when null; OnStop sets it back to null.
        /// </summary>
        private ITcpServerEngine SrvEngine { get; set; }   //服务端网络引擎

        #region 构造函数

        /// <summary>
        /// .ctor
        /// </summary>
        public DranoRa()
        {
            InitializeComponent();

            //创建服务端, 这里使用Tcp参考示例
            SrvEngine=NetworkEngineFactory.CreateTextTcpServerEngine(6688, new DefaultTextContractHelper(new string[]{"\0"}));
        }

        #endregion

        #region 公开方法

        /// <summary>
        /// 服务启动
        /// </summary>
        protected override void OnStart(string[] args)
        {
            //服务停止后重新创建服务端
            if (SrvEngine == null)
            {
                // Needed after a stop/start cycle, because OnStop disposes the engine and nulls
                // this property.
                SrvEngine = NetworkEngineFactory.CreateTextTcpServerEngine(6688, new DefaultTextContractHelper(new string[]{"\0"}));
            }

            //注册事件
            SrvEngine.ClientConnected += new CbDelegate<IPEndPoint>(OnClientConnected);
            SrvEngine.ClientDisconnected+=new CbDelegate<IPEndPoint>(OnClientDisconnected);
            SrvEngine.MessageReceived += new CbDelegate<IPEndPoint, byte[]>(OnMessageReceived);

            //设置服务器最大包大小 20K
            SrvEngine.MaxMessageSize = 20000;
            //初始化网络服务
            SrvEngine.Initialize();
        }

        private void OnLogWrite(int level)
        {
        }
        /// <summary>
        /// 关闭服务
        /// </summary>
        protected override void OnStop()
        {
            // Any exception from closing or disposing is swallowed, so the stop still completes.
            try
            {
                SrvEngine.CloseAllClient();
                SrvEngine.Dispose();
                // Clearing the property makes the next OnStart create a new engine instead of
                // reusing the disposed one.
                SrvEngine = null;
            }
            catch { } 

        }


        /// <summary>
        /// 释放服务资源
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected override void Dispose(bool disposing)
        {
            // Clean up any components being used.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Service生成的代码

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion

        #region 服务端事件处理

        /// <summary>
        /// 客户端连接时的处理
        /// </summary>
        /// <param name="ipe">客户端ip</param>
        void OnClientConnected(IPEndPoint ipe)
        {
            // Connections from any address other than 127.x.x.x or ::1 are dropped as soon as they
            // connect.
            if (!IsLocalClient(ipe))
            {
                SrvEngine.CloseClient(ipe);
            }
        }

        /// <summary>
        /// 客户端是否来自本机
        /// </summary>
        /// <param name="ipe">客户端ip</param>
        private static bool IsLocalClient(IPEndPoint ipe)
        {
            return ipe != null && IPAddress.IsLoopback(ipe.Address);
        }

        /// <summary>
        /// 收到客户端消息时的处理
        /// </summary>
        /// <param name="ipe">客户端ip</param>
        /// <param name="msg">客户端传递来的消息d</param>
        void OnMessageReceived(IPEndPoint ipe, byte[] msg)
        {
            // Checked again per message, so a non-loopback client that sends before its close
            // takes effect gets no reply.
            if (!IsLocalClient(ipe))
            {
                return;
            }
            string msgStr=Encoding.UTF8.GetString(msg);//有些情况下读取到的byte[]会长大
            string send_msg="";
            try
            {
                // Drops the final character of the decoded text. An empty message makes Substring
                // throw, and the catch below swallows it, so no reply is sent.
                msgStr = msgStr.Substring(0, msgStr.Length - 1);
                // Everything after the first '#' is an argument. For "SDT_ReadCard#X" this gives
                // ["SDT_ReadCard", "X"], and only _arg[1] is ever used.
                string[] _arg= msgStr.Split('#');
                // Commands are matched with Contains, not equality, in this fixed order, so the
                // first name found anywhere in the text wins.
                if(msgStr.Contains("SDT_OpenReader"))
                {
                    send_msg=new CardReader().SDT_OpenReader().ToString()+"\0";
                    SrvEngine.SendMessageToClient(ipe, Encoding.UTF8.GetBytes(send_msg));
                }
                else if (msgStr.Contains("SDT_ReadCard"))
                {
                    // With no '#' in the message, the overload without an argument is called.
                    if (_arg.Length > 1)
                    {
                        send_msg = new CardReader().SDT_ReadCard(_arg[1]).ToString() + "\0";
                    }
                    else
                    {
                        send_msg = new CardReader().SDT_ReadCard().ToString() + "\0";
                    }
                    SrvEngine.SendMessageToClient(ipe, Encoding.UTF8.GetBytes(send_msg));
                }
                else if (msgStr.Contains("SDT_CloseReader"))
                {   
                    string con = new CardReader().SDT_CloseReader().ToString() + "\0";
                    SrvEngine.SendMessageToClient(ipe, Encoding.UTF8.GetBytes(con));
                }
                else if (msgStr.Contains("SDT_Check"))
                {
                    string con = new CardReader().SDT_Check().ToString() + "\0";
                    SrvEngine.SendMessageToClient(ipe, Encoding.UTF8.GetBytes(con));
                }
                else if(msgStr.Contains("SDT_ClearZP"))
                {
                    // Same optional-argument rule as SDT_ReadCard: _arg[1] is passed when present.
                    if (_arg.Length > 1)
                    {
                        send_msg = new CardReader().SDT_ClearZP(_arg[1]).ToString() + "\0";
                    }
                    else
                    {
                        send_msg = new CardReader().SDT_ClearZP().ToString() + "\0";
                    }
                    SrvEngine.SendMessageToClient(ipe, Encoding.UTF8.GetBytes(send_msg));
                }
                else
                {
                    // Text that contains none of the known command names still gets a
                    // null-terminated reply, so the client is not left waiting.
                    string con="Api not find!" + "\0";
                    SrvEngine.SendMessageToClient(ipe, Encoding.UTF8.GetBytes(con));
                }

            }
            catch
            {
                
            }
        }

        /// <summary>
        /// 客户端断开时的处理
        /// </summary>
        /// <param name="ipe">客户端ip</param>
        void OnClientDisconnected(IPEndPoint ipe)
        {
            // Closes the engine's entry for the endpoint once the client has gone.
            SrvEngine.CloseClient(ipe);
        }

        #endregion


    }
}
