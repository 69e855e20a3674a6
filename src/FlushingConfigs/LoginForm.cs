/*
 * Checks the typed account, domain and password with impersonateValidUser. On success it hides
 * this form, shows MainForm modally and closes once MainForm is closed; otherwise it shows a
 * failure message.
 */
using System;
using System.Windows.Forms;

namespace FlushingConfigs
{
    /// <summary>
    /// 用域账号登录, 成功后打开主窗口.
    /// </summary>
    public partial class LoginForm : Form
    {
        public LoginForm()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            if (new UserLoginForDomain().impersonateValidUser(txtUser.Text, txtDomain.Text, txtPassword.Text))
            {
                Hide();
                new MainForm().ShowDialog();
                Close();
            }
            else
            {
                lblMsg.Text = "登录失败, 请检查账号、域和密码.";
            }
        }
    }
}
