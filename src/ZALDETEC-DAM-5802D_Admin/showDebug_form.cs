/*
 * Keeps a read-only, scrollable log of command records in a separate window. add_record may be
 * called from a reading thread; it and CreateHandle share one lock on the text box, so a record is
 * appended directly while no window handle exists and queued to the UI thread once it does.
 */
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
            lock (record_txt)
            {
                if (this.IsHandleCreated)
                {
                    // Once the handle exists, the TextBox may only be touched on its UI thread, so
                    // the append is queued there with BeginInvoke and runs after the lock is
                    // released.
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
        }

        // 窗口显示时才建句柄，建好之前的记录都在锁内追加
        protected override void CreateHandle()
        {
            lock (record_txt)
            {
                base.CreateHandle();
            }
        }

        public String get_record()
        {
            lock (record_txt)
            {
                return record_txt.Text;
            }
        }
    }
}
