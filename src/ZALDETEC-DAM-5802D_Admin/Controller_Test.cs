/*
 * Puts a fixed default record-file path into the text of any given control.
 */
using System.Windows.Forms;

namespace JalsaTo
{
    public class Controller_Test
    {
        // 填入默认的记录保存路径（与设置文件同目录）
        public void setControl(Control control)
        {
            control.Text = "C:\\dalvavik\\5802d_record.txt";
        }
    }
}
