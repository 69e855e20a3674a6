using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace FlushingConfigs.Utils
{
    public class Cmd
    {
        /// <summary>
        /// Runs command in a hidden cmd.exe inside workingDirectory and waits until it exits.
        /// Nothing is read from the redirected output or error streams.
        /// </summary>
        public static void StartCmd(string workingDirectory, string command)
        {
            //创建一个进程（cmd进程）
            Process p = new Process();
            //设置运行程序为cmd程序
            p.StartInfo.FileName = "cmd.exe";
            //设置当前目录
            p.StartInfo.WorkingDirectory = workingDirectory;
            //禁用shell启动进程
            p.StartInfo.UseShellExecute = false;
            //启用事件
            p.EnableRaisingEvents = true;
            //重定向标准输入
            p.StartInfo.RedirectStandardInput = true;
            //重定向标准输出
            p.StartInfo.RedirectStandardOutput = true;
            //重定向错误输出
            p.StartInfo.RedirectStandardError = true;
            //禁用cmd窗口
            p.StartInfo.CreateNoWindow = true;
            //启动进程
            p.Start();

            //将要执行的命令写入标准输入
            p.StandardInput.WriteLine(command);
            //退出cmd进程
            p.StandardInput.WriteLine("exit");
            //等待cmd进程退出
            p.WaitForExit();

            //关闭进程
            p.Close();

        }
    }
}
