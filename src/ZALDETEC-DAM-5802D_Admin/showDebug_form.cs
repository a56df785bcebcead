using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalsaTo
{
    // 命令记录窗口
    public class showDebug_form : Form
    {
        private TextBox record_txt = new TextBox();

        public showDebug_form()
        {
            this.Text = "命令记录";
            this.ClientSize = new Size(600, 400);
            record_txt.Multiline = true;
            record_txt.ReadOnly = true;
            record_txt.ScrollBars = ScrollBars.Vertical;
            record_txt.Dock = DockStyle.Fill;
            this.Controls.Add(record_txt);
        }

        // 追加一行记录，读取线程也会调用
        public void add_record(String record, int type)
        {
            if (this.IsHandleCreated)
            {
                this.BeginInvoke(new EventHandler(delegate
                {
                    record_txt.AppendText(record + "\r\n");
                }));
            }
            else
            {
                record_txt.AppendText(record + "\r\n");
            }
        }

        public String get_record()
        {
            return record_txt.Text;
        }
    }
}
