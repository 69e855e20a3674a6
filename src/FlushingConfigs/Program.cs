/*
 * Entry point of a config-flushing tool that runs either as a console command or as a Windows
 * Forms GUI. Main installs exception handlers that show a message box, and then CheckCommandLine
 * decides the mode. It returns true when it has handled the run, by reporting expiry, creating the
 * config table or flushing a named target, and false only when there are no arguments, which
 * starts the GUI. Both modes first compare the expiry date with time fetched from an NTP server,
 * so each start needs network access. Flush wraps FlushData.Flush and turns its exceptions into a
 * message string.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FlushingConfigs.Utils;
using MySql.Data.MySqlClient;

namespace FlushingConfigs
{
    sealed class Program
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [STAThread]
        static void Main(string[] args)
        {
            // Handlers are installed first so that exceptions raised during startup, including the
            // network time lookup, are shown in a message box.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            CSharpUtil.Net.LoadResourceDll.RegistDLL();
            if (!CheckCommandLine(args))
            {
                StartGui();
            }
        }
#pragma warning disable CS0169
        /// <summary>
        /// Matches version strings such as 1.10.0.
        /// </summary>
        public static Regex verCheck = new Regex(@"^([1-9]\d+|[0-9])(.([1-9]\d+|[0-9])){2}$");
#pragma warning restore CS0169

        static bool needLogin = false;
        private static DateTime expireDate = new DateTime(2025, 3, 28);
        public static bool CheckCommandLine(string[] args)
        {
            var now = DateTime.Now;
            now = getWebTime();
            // Past expiry the run counts as handled, so the GUI is not started either.
            if (now > expireDate)
            {
                Console.WriteLine($"此发行版已经过期, 请联系作者获得新版本.\n (expiration date: {expireDate.ToString()})");
                Console.ReadKey();
                return true;
            }
            else if (args.Length > 0)
            {
                switch (args[0])
                {
                    case "-ct":
                        {
                            // 创建配置表
                            Console.WriteLine("Creating config tab");
                            // -ct prints each line returned by Config_Item.CreateTable.
                            Config_Item.CreateTable().ForEach(Console.WriteLine);
                        }
                        break;
                    default:
                        {
                            var key = args[0];
                            // Any other first argument names a target in settings.json; an unknown
                            // name prints the help text instead.
                            if (JsonConfig.Ins.Targets.TryGetValue(key, out var ta))
                            {
                                Console.WriteLine("flushing " + key + " data " + ta.clientVersion + ".");
                                Console.WriteLine(Flush(ta));
                            }
                            else
                            {
                                Help();
                            }
                        }
                        break;
                }
                // Returning true whenever arguments are present keeps the console run from opening
                // the GUI afterwards.
                return true;
            }
            return false;
        }

        public static string Flush(JsonConfig.Target t = null)
        {
            string prikey = JsonConfig.Ins.prikey;
            // The prikey setting is treated as a file path, and without that file nothing is
            // flushed.
            if (!File.Exists(prikey))
            {
                return "没有找到密钥文件！请检查配置信息并确认密钥文件存在。";
            }
            try
            {
                FlushData.Instance.Flush(t);
            }
            catch (MySqlException ex)
            {
                // MySQL error numbers 1042, 1045 and 1146 mean the server host could not be
                // reached, access was denied, and a table does not exist.
                switch (ex.Number)
                {
                    case 1042: return $"无法连接到数据库, 请联系程序员.";
                    case 1045: return $"账号密码错误, 请重试.";
                    case 1146: return $"表格不存在, 请联系程序员.";
                    default:
                        return ex.Message + ex.StackTrace;
                }
            }
            catch (Exception ex)
            {
                return ex.Message + ex.StackTrace;
            }
            // Reached only when FlushData.Flush returned without throwing.
            return "ok";
        }
        static void Help(bool cultrureIsZh = true)
        {
            Console.Title = "Flushing configs - Demo Tools";
            Console.WriteLine("配置刷新工具-控制台");
            Console.WriteLine("版权所有 (c) 2016 - {0} 示例作者@示例公司", DateTime.Now.Year);
            Console.WriteLine($"功能：依据配置表的设置将MySQL中的表转换为特定数据，\n\t并上传到服务器（需接收程序）.");
            Console.WriteLine($"用法: {Environment.CommandLine} [-help|/?]|[-ct]|[target] \n\t -help|/? \t 显示本提示文本 \n\t -ct \t 创建初始配置表 \n\t target \t 启用cmd 模式, 并执行刷数据到target服务器的动作 \n\t 无参数的情况下显式GUI界面. ");
        }

        static void StartGui()
        {
            // The console window is hidden by its title, because a console process launched
            // without arguments still owns one.
            HideConsole();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // needLogin starts false and is not changed in this class, so the MainForm branch is
            // taken.
            if (needLogin)
            {
                Application.Run(new LoginForm());
            }
            else
            {
                var now = DateTime.Now;
                now = getWebTime();
                System.Diagnostics.Debug.WriteLine(now);
                // The main window opens only while network time is before the expiry date;
                // otherwise a warning is shown and Main returns.
                if (now < expireDate)
                    Application.Run(new MainForm());
                else
                    MessageBox.Show($"此发行版已经过期, 请联系作者获得新版本.\n (expiration date: {expireDate.ToString()})", "抱歉, 要说拜拜了", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.StackTrace, e.Exception.Message);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            MessageBox.Show(ex.StackTrace, ex.Message);
        }


        public static DateTime getWebTime()
        {
            //NTP 时间戳的数据格式是一个48位byte的数组，首先将数组所有数据填充为0，根据NTP协议要求，
            //必须设置第一位的值为27 (LI, VN, Mode) : 00, 011, 011
            byte[] ntpData = new byte[48]; 
            ntpData[0] = 0x1B;
            //获取域名对应ip
            IPAddress[] addresses = Dns.GetHostEntry("time1.aliyun.com").AddressList; // get server list
            // Uses the first IPv4 address, which the InterNetwork socket below can reach.
            IPEndPoint ipEndPoint = new IPEndPoint(addresses.First(a => a.AddressFamily == AddressFamily.InterNetwork), 123);// 123表示sntp udp 端口  

            //绑定upd协议soceket 
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect(ipEndPoint);
            // Receive below waits at most three seconds and throws SocketException if no reply
            // arrives; the reply overwrites the request buffer.
            socket.ReceiveTimeout = 3000;
            socket.Send(ntpData);
            socket.Receive(ntpData);
            socket.Close();

            // 得到的数据是以秒数表示，分别截取整数部分和小数部分
            ulong intPart = BitConverter.ToUInt32(ntpData, 40);
            ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

            //网络字节顺序与本地字节顺序相反，所以需要转换 
            intPart = swapEndian(intPart);
            fractPart = swapEndian(fractPart);

            //毫秒数
            var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            // NTP 起始时间为1900年1月1日 (UTC)
            var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

            //to local times
            return networkDateTime.ToLocalTime();
        }


        /// <summary>
        /// Reverses the four low bytes, turning big-endian 0x11223344 into 0x44332211; any higher
        /// bits of x are dropped.
        /// </summary>
        private static uint swapEndian(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                          ((x & 0x0000ff00) << 8) +
                          ((x & 0x00ff0000) >> 8) +
                          ((x & 0xff000000) >> 24));
        }

        private static void HideConsole()
        {
            String strTitle = Console.Title;
            // Looks the console up by class and current title; if none matches, nothing is hidden.
            IntPtr handle = FindWindow("ConsoleWindowClass", strTitle);
            if (handle != IntPtr.Zero)
            {
                ShowWindow(handle, 0);//SW_HIDE
            }
        }

    }
}
