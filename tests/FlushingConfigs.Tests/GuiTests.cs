/*
 * Opens the main window on freshly built tables, checks its title and target list, then clicks
 * flush once on a good config and once after adding a row the flush cannot handle.
 */
using System;
using System.Linq;
using Xunit;

namespace FlushingConfigs.Tests
{
    public class GuiTests
    {
        [Fact]
        public void MainForm_FlushButton_ShowsTheResult()
        {
            TestDb.MakeTables();
            using (var form = new MainForm())
            {
                form.Show();
                Assert.Equal("配置刷新工具", form.Text);
                Assert.Equal(new object[] { "dev" }, form.cbTargets.Items.Cast<object>());
                form.btnFlush.PerformClick();
                Assert.Equal("ok", form.txtResult.Text);

                // A failed flush also shows the table and model it stopped at.
                TestDb.MakeTables("('t_drop', 'bad', 'NoSuchReader')");
                form.btnFlush.PerformClick();
                // The added row comes after the five rows MakeTables always inserts, so it is the
                // sixth.
                Assert.StartsWith("配置表第 6 行", form.txtResult.Text);
                Assert.EndsWith(Environment.NewLine + "t_drop,bad", form.txtResult.Text);
            }
        }
    }
}
