using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalsaTo
{
    public partial class Form1
    {
        private void InitializeComponent()
        {
            this.components = new Container();
            this.auto_read_analog = new System.Windows.Forms.Timer(this.components) { Interval = 1000 };
            this.cali_timer = new System.Windows.Forms.Timer(this.components) { Interval = 1000 };
            this.timeout_info = new System.Windows.Forms.Timer(this.components) { Interval = 1000 };
            this.auto_read_analog.Tick += new EventHandler(this.auto_read_analog_Tick);
            this.cali_timer.Tick += new EventHandler(this.cali_timer_Tick);
            this.timeout_info.Tick += new EventHandler(this.timeout_info_Tick);

            // 串口连接
            add_caption(this, "端口：", 10, 10);
            this.cm_serialport = add(this, new ComboBox(), "", 55, 10, 120);
            add_caption(this, "波特率：", 185, 10);
            this.com_baudrate_show = add_combo(this, 245, 10, 80);
            add_caption(this, "数据位：", 335, 10);
            this.comDataBits = add_combo(this, 395, 10, 50, "7", "8", "9");
            this.comDataBits.SelectedIndex = 1;
            add_caption(this, "校验：", 455, 10);
            this.comParityBits = add_combo(this, 500, 10, 65, "NONE", "ODD", "EVEN");
            add_caption(this, "停止位：", 575, 10);
            this.comStopBits = add_combo(this, 635, 10, 50, "1", "1.5", "2");
            add_caption(this, "地址：", 695, 10);
            this.txt_slave = add(this, new TextBox(), "01", 740, 10, 40);
            this.btn_con = add(this, new Button() { BackColor = Color.PeachPuff }, "连接串口", 795, 8, 90);
            this.btn_con.Click += new EventHandler(this.btn_con_Click);

            // 设备信息
            this.groupBox1 = add(this, new GroupBox() { Height = 110 }, "设备信息", 10, 40, 330);
            add_caption(this.groupBox1, "产品型号：", 10, 22);
            this.tb_product_type = add(this.groupBox1, new TextBox() { ReadOnly = true }, "...", 90, 22, 90);
            add_caption(this.groupBox1, "系列：", 10, 50);
            this.txt_series = add(this.groupBox1, new TextBox() { ReadOnly = true }, "...", 90, 50, 90);
            add_caption(this.groupBox1, "固件版本：", 10, 78);
            this.tb_firm_modelnumber = add(this.groupBox1, new TextBox() { ReadOnly = true }, "...", 90, 78, 90);
            this.read_ver_btn = add(this.groupBox1, new Button(), "读取", 200, 20, 80);
            this.read_ver_btn.Click += new EventHandler(this.read_ver_btn_Click);

            // 通讯参数设置
            this.com_gb = add(this, new GroupBox() { Height = 110 }, "通讯参数设置", 350, 40, 560);
            add_caption(this.com_gb, "波特率：", 10, 25);
            this.com_baudrate_set = add_combo(this.com_gb, 70, 25, 80);
            add_caption(this.com_gb, "数据位：", 165, 25);
            this.cm_databit_set = add_combo(this.com_gb, 225, 25, 50, "7", "8", "9");
            add_caption(this.com_gb, "校验：", 290, 25);
            this.cm_p_set = add_combo(this.com_gb, 335, 25, 65, "NONE", "ODD", "EVEN");
            add_caption(this.com_gb, "停止位：", 415, 25);
            this.cm_stopbit_set = add_combo(this.com_gb, 475, 25, 50, "1", "1.5", "2");
            add_caption(this.com_gb, "地址：", 10, 65);
            this.tx_slave_set = add(this.com_gb, new TextBox(), "", 70, 65, 50);
            this.tx_slave_set.KeyPress += new KeyPressEventHandler(this.tx_slave_set_KeyPress);
            this.update_baudrate_btn = add(this.com_gb, new Button(), "写入", 165, 63, 90);
            this.update_baudrate_btn.Click += new EventHandler(this.update_baudrate_btn_Click);
            this.btn_reset = add(this.com_gb, new Button(), "复位", 270, 63, 90);
            this.btn_reset.Click += new EventHandler(this.btn_reset_Click);
            this.btn_factory = add(this.com_gb, new Button(), "恢复出厂", 375, 63, 90);
            this.btn_factory.Click += new EventHandler(this.btn_factory_Click);

            // k、b参数
            this.passage_pro_set_gb = add(this, new GroupBox() { Height = 270 }, "参数设置", 920, 40, 230);
            add_k_b(1, out this.passage_1_k, out this.passage_1_b);
            add_k_b(2, out this.passage_2_k, out this.passage_2_b);
            add_k_b(3, out this.passage_3_k, out this.passage_3_b);
            add_k_b(4, out this.passage_4_k, out this.passage_4_b);
            add_k_b(5, out this.passage_5_k, out this.passage_5_b);
            add_k_b(6, out this.passage_6_k, out this.passage_6_b);
            add_k_b(7, out this.passage_7_k, out this.passage_7_b);
            add_k_b(8, out this.passage_8_k, out this.passage_8_b);
            this.btn_get_pr_k = add(this.passage_pro_set_gb, new Button(), "读取", 10, 232, 90);
            this.btn_get_pr_k.Click += new EventHandler(this.btn_get_pr_k_Click);
            this.save_passage_parm_btn = add(this.passage_pro_set_gb, new Button(), "保存", 120, 232, 90);
            this.save_passage_parm_btn.Click += new EventHandler(this.save_passage_parm_btn_Click);

            // 记录
            add_caption(this, "记录路径：", 920, 325);
            this.save_url_txt = add(this, new TextBox(), "", 920, 350, 230);
            this.btn_setText_class = add(this, new Button(), "默认路径", 920, 380, 110);
            this.btn_setText_class.Click += new EventHandler(this.btn_setText_class_Click);
            this.save_record_btn = add(this, new Button(), "保存记录", 1040, 380, 110);
            this.save_record_btn.Click += new EventHandler(this.save_record_btn_Click);
            this.btn_show_command_btn = add(this, new Button(), "命令记录", 920, 415, 110);
            this.btn_show_command_btn.Click += new EventHandler(this.btn_show_command_btn_Click);

            // 页面
            this.tabControl1 = add(this, new TabControl() { Height = 400 }, "", 10, 160, 900);
            this.Analog_Qty_Collection = add(this.tabControl1, new TabPage() { Name = "Analog_Qty_Collection" }, "模拟量采集", 0, 0, 0);
            this.Relay = add(this.tabControl1, new TabPage() { Name = "Relay" }, "继电器", 0, 0, 0);
            this.Relay_up = add(this.tabControl1, new TabPage() { Name = "Relay_up" }, "联动继电器", 0, 0, 0);
            this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);

            this.passage_1_gb = add_passage(1, out this.radioButton1, out this.passage_1_05_txt, out this.radioButton2, out this.passage_1_2_txt,
                out this.radioButton3, out this.passage_1_3_txt, out this.passage_1_4_txt, out this.passage_1_adc_txt, out this.work_unit1_txt_1);
            this.passage_2_gb = add_passage(2, out this.radioButton6, out this.passage_2_05_txt, out this.radioButton7, out this.passage_2_2_txt,
                out this.radioButton8, out this.passage_2_3_txt, out this.passage_2_4_txt, out this.passage_2_adc_txt, out this.work_unit1_txt_2);
            this.passage_3_gb = add_passage(3, out this.radioButton10, out this.passage_3_05_txt, out this.radioButton11, out this.passage_3_2_txt,
                out this.radioButton12, out this.passage_3_3_txt, out this.passage_3_4_txt, out this.passage_3_adc_txt, out this.work_unit1_txt_3);
            this.passage_4_gb = add_passage(4, out this.radioButton14, out this.passage_4_05_txt, out this.radioButton15, out this.passage_4_2_txt,
                out this.radioButton16, out this.passage_4_3_txt, out this.passage_4_4_txt, out this.passage_4_adc_txt, out this.work_unit1_txt_4);
            this.passage_5_gb = add_passage(5, out this.radioButton18, out this.passage_5_05_txt, out this.radioButton19, out this.passage_5_2_txt,
                out this.radioButton20, out this.passage_5_3_txt, out this.passage_5_4_txt, out this.passage_5_adc_txt, out this.work_unit1_txt_5);
            this.passage_6_gb = add_passage(6, out this.radioButton22, out this.passage_6_05_txt, out this.radioButton23, out this.passage_6_2_txt,
                out this.radioButton24, out this.passage_6_3_txt, out this.passage_6_4_txt, out this.passage_6_adc_txt, out this.work_unit1_txt_6);
            this.passage_7_gb = add_passage(7, out this.radioButton26, out this.passage_7_05_txt, out this.radioButton27, out this.passage_7_2_txt,
                out this.radioButton28, out this.passage_7_3_txt, out this.passage_7_4_txt, out this.passage_7_adc_txt, out this.work_unit1_txt_7);
            this.passage_8_gb = add_passage(8, out this.radioButton30, out this.passage_8_05_txt, out this.radioButton31, out this.passage_8_2_txt,
                out this.radioButton32, out this.passage_8_3_txt, out this.passage_8_4_txt, out this.passage_8_adc_txt, out this.work_unit1_txt_8);

            add_caption(this.Analog_Qty_Collection, "读取间隔(秒)：", 5, 335);
            this.auto_read_proqty_txt = add(this.Analog_Qty_Collection, new TextBox(), "1", 100, 335, 40);
            this.auto_read_proqty_txt.KeyPress += new KeyPressEventHandler(this.auto_read_proqty_txt_KeyPress);
            this.lb_analog_status = add(this.Analog_Qty_Collection, new Label() { AutoSize = true, Visible = false, ForeColor = Color.Green }, "自动读取中...", 150, 338, 0);
            this.calibration_btn = add(this.Analog_Qty_Collection, new Button(), "开始校准", 300, 333, 90);
            this.calibration_btn.Click += new EventHandler(this.calibration_btn_Click);
            this.stop_calibration_btn = add(this.Analog_Qty_Collection, new Button() { Enabled = false, BackColor = Color.Gainsboro }, "停止校准", 400, 333, 90);
            this.stop_calibration_btn.Click += new EventHandler(this.stop_calibration_btn_Click);
            this.lb_cali_statu_head = add(this.Analog_Qty_Collection, new Label() { AutoSize = true, Visible = false }, "校准：", 500, 338, 0);
            this.calibration_status = add(this.Analog_Qty_Collection, new Label() { AutoSize = true, Visible = false }, "", 545, 338, 0);

            // 继电器
            this.relay_on_btn = add(this.Relay, new Button(), "打开", 20, 20, 90);
            this.relay_on_btn.Click += new EventHandler(this.relay_on_btn_Click);
            this.relay_close_btn = add(this.Relay, new Button(), "关闭", 120, 20, 90);
            this.relay_close_btn.Click += new EventHandler(this.relay_close_btn_Click);
            this.relay_reversal_btn = add(this.Relay, new Button(), "翻转", 220, 20, 90);
            this.relay_reversal_btn.Click += new EventHandler(this.relay_reversal_btn_Click);
            add_caption(this.Relay, "延时(ms)：", 20, 60);
            this.relay_delayed_txt = add(this.Relay, new TextBox(), "0", 100, 60, 80);

            this.lb_status = add(this, new Label() { AutoSize = true }, "", 10, 570, 0);
            this.ClientSize = new Size(1160, 595);
            this.Text = "ZALDETEC DAM-5802D 配置工具";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Resize += new EventHandler(this.Form1_Resize);
        }

        private T add<T>(Control parent, T control, String text, int x, int y, int width) where T : Control
        {
            control.Text = text;
            control.Location = new Point(x, y);
            if (width > 0)
            {
                control.Width = width;
            }
            parent.Controls.Add(control);
            return control;
        }

        // 输入框前的说明文字
        private void add_caption(Control parent, String text, int x, int y)
        {
            add(parent, new Label() { AutoSize = true }, text, x, y + 3, 0);
        }

        private ComboBox add_combo(Control parent, int x, int y, int width, params String[] items)
        {
            ComboBox combo = add(parent, new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList }, "", x, y, width);
            combo.Items.AddRange(items);
            if (items.Length > 0)
            {
                combo.SelectedIndex = 0;
            }
            return combo;
        }

        private void add_k_b(int n, out TextBox passage_k, out TextBox passage_b)
        {
            int y = 20 + 26 * (n - 1);
            add_caption(this.passage_pro_set_gb, "k" + n + "：", 10, y);
            passage_k = add(this.passage_pro_set_gb, new TextBox(), "", 40, y, 70);
            add_caption(this.passage_pro_set_gb, "b" + n + "：", 120, y);
            passage_b = add(this.passage_pro_set_gb, new TextBox(), "", 150, y, 70);
        }

        // 一个通道：三个量程及其数值框，当前值、ADC码值和单位
        private GroupBox add_passage(int n, out RadioButton rb_05, out TextBox txt_05, out RadioButton rb_2, out TextBox txt_2,
            out RadioButton rb_3, out TextBox txt_3, out TextBox txt_4, out TextBox txt_adc, out TextBox work_unit)
        {
            GroupBox gb = add(this.Analog_Qty_Collection, new GroupBox() { Height = 160 }, "通道" + n, 5 + 220 * ((n - 1) % 4), 5 + 163 * ((n - 1) / 4), 215);
            rb_05 = add(gb, new RadioButton() { Tag = "passage", Checked = true }, "0~5V：", 8, 18, 84);
            txt_05 = add(gb, new TextBox() { Tag = "passagetext" }, "", 92, 18, 113);
            rb_2 = add(gb, new RadioButton() { Tag = "passage" }, "0~10V：", 8, 45, 84);
            txt_2 = add(gb, new TextBox() { Tag = "passagetext" }, "", 92, 45, 113);
            rb_3 = add(gb, new RadioButton() { Tag = "passage" }, "0~20mA：", 8, 72, 84);
            txt_3 = add(gb, new TextBox() { Tag = "passagetext" }, "", 92, 72, 113);
            add_caption(gb, "当前值：", 8, 100);
            txt_4 = add(gb, new TextBox(), "", 92, 100, 113);
            add_caption(gb, "ADC：", 8, 128);
            txt_adc = add(gb, new TextBox(), "", 50, 128, 60);
            add_caption(gb, "单位：", 118, 128);
            work_unit = add(gb, new TextBox(), "", 160, 128, 45);
            return gb;
        }
    }
}
