/*
 * Lists the target keys in a drop-down, preselecting the first. A click runs Program.Flush for the
 * chosen target and shows "ok", or the error together with FlushData.debMsg.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace FlushingConfigs
{
    /// <summary>
    /// 选择目标并刷新数据.
    /// </summary>
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            Text = JsonConfig.Ins.title;
            cbTargets.Items.AddRange(JsonConfig.Ins.Targets.Keys.ToArray<object>());
            if (cbTargets.Items.Count > 0) cbTargets.SelectedIndex = 0;
        }

        private void btnFlush_Click(object sender, EventArgs e)
        {
            if (!JsonConfig.Ins.Targets.TryGetValue(cbTargets.Text, out var target)) return;
            btnFlush.Enabled = false;
            txtResult.Text = "flushing " + cbTargets.Text + " data " + target.clientVersion + ".";
            // Flush runs on the UI thread, so DoEvents lets the status text paint first. The
            // disabled button blocks a second click while the flush runs.
            Application.DoEvents();
            string msg = Program.Flush(target);
            // 出错时同时显示出错的表和模型.
            txtResult.Text = msg == "ok" ? msg : msg + Environment.NewLine + FlushData.debMsg;
            btnFlush.Enabled = true;
        }
    }
}
