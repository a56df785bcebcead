/*
 * Hosts the main window of a serial-port admin tool and holds a Modbus helper, a debug form and
 * the connection state. At construction it fills the port and baud-rate lists, restores the last
 * connection and channel settings from a key:value text file, and takes one tab out of the tab
 * control. The connect button opens or closes the port depending on the shared conStatus flag.
 * After opening it runs a fixed sequence of device reads and then starts the auto_read_analog
 * timer. Each tick of that timer checks conStatus again, derives its own interval from a seconds
 * field and starts a background thread running read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace JalsaTo
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Null until the first connect; a new SerialPort is built on every open, and the close
		/// branch checks for null before touching it.
		/// </summary>
		private SerialPort serialPort;

		private Modbus modbus = new Modbus();

		private showDebug_form show_debug_form = new showDebug_form();

		/// <summary>
		/// Connection flag shared by the connect button and the analog timer: 0 means closed and 1
		/// means the port was opened. It becomes 1 right after Open, so an exception in the reads
		/// that follow still leaves it at 1, and the next click takes the close path.
		/// </summary>
		private int conStatus = 0;

		/// <summary>
		/// Thirty-two slots, the same count as the y1 to y32 buttons and delay boxes declared
		/// below.
		/// </summary>
		private int[] y_arr = new int[32];

		private int[] y_arr_statu = new int[32];

		private IContainer components;
		private Panel panel3;
		private GroupBox passage_pro_set_gb;
		private Panel panel7;
		private TextBox textBox1;
		private TextBox get_back_rev;
		private Button btn_get_pr_k;
		private Button save_passage_parm_btn;
		private TextBox passage_8_k;
		private TextBox passage_4_k;
		private TextBox passage_7_k;
		private TextBox passage_3_k;
		private TextBox passage_6_k;
		private TextBox passage_2_k;
		private TextBox passage_5_k;
		private TextBox passage_1_k;
		private Label label123;
		private Label label111;
		private Label label122;
		private Label label105;
		private Label label121;
		private Label label102;
		private Label label120;
		private Label label119;
		private Label label108;
		private Label label118;
		private Label label110;
		private Label label117;
		private Label label104;
		private Label label116;
		private Label label101;
		private TextBox passage_8_b;
		private Label label107;
		private Label label115;
		private TextBox passage_4_b;
		private TextBox passage_7_b;
		private Label label109;
		private Label label114;
		private TextBox passage_3_b;
		private TextBox passage_6_b;
		private Label label6;
		private Label label103;
		private Label label113;
		private TextBox passage_2_b;
		private TextBox passage_5_b;
		private Label label5;
		private Label label100;
		private Label label112;
		private TextBox passage_1_b;
		private Label label4;
		private Label label106;
		private Panel panel2;
		private TabControl tabControl1;
		private TabPage Analog_Qty_Collection;
		private Label label27;
		private GroupBox passage_8_gb;
		private Label label36;
		private TextBox work_unit1_txt_8;
		private TextBox passage_8_3_txt;
		private TextBox passage_8_4_txt;
		private TextBox passage_8_adc_txt;
		private TextBox passage_8_05_txt;
		private RadioButton radioButton30;
		private RadioButton radioButton31;
		private TextBox passage_8_2_txt;
		private RadioButton radioButton32;
		private Label label99;
		private Label label25;
		private GroupBox passage_7_gb;
		private Label label35;
		private TextBox work_unit1_txt_7;
		private TextBox passage_7_3_txt;
		private TextBox passage_7_4_txt;
		private TextBox passage_7_adc_txt;
		private TextBox passage_7_05_txt;
		private RadioButton radioButton26;
		private RadioButton radioButton27;
		private TextBox passage_7_2_txt;
		private RadioButton radioButton28;
		private Label label98;
		private Label label24;
		private GroupBox passage_6_gb;
		private Label label34;
		private TextBox work_unit1_txt_6;
		private TextBox passage_6_3_txt;
		private TextBox passage_6_4_txt;
		private TextBox passage_6_adc_txt;
		private TextBox passage_6_05_txt;
		private RadioButton radioButton22;
		private RadioButton radioButton23;
		private TextBox passage_6_2_txt;
		private RadioButton radioButton24;
		private Label label97;
		private Label label23;
		private GroupBox passage_5_gb;
		private Label label33;
		private TextBox work_unit1_txt_5;
		private TextBox passage_5_3_txt;
		private TextBox passage_5_4_txt;
		private TextBox passage_5_adc_txt;
		private TextBox passage_5_05_txt;
		private RadioButton radioButton18;
		private RadioButton radioButton19;
		private TextBox passage_5_2_txt;
		private RadioButton radioButton20;
		private Label label96;
		private Label label22;
		private GroupBox passage_4_gb;
		private Label label32;
		private TextBox work_unit1_txt_4;
		private TextBox passage_4_3_txt;
		private TextBox passage_4_4_txt;
		private TextBox passage_4_adc_txt;
		private TextBox passage_4_05_txt;
		private RadioButton radioButton14;
		private RadioButton radioButton15;
		private TextBox passage_4_2_txt;
		private RadioButton radioButton16;
		private Label label95;
		private Label label21;
		private GroupBox passage_3_gb;
		private Label label31;
		private TextBox work_unit1_txt_3;
		private TextBox passage_3_3_txt;
		private TextBox passage_3_4_txt;
		private TextBox passage_3_adc_txt;
		private TextBox passage_3_05_txt;
		private RadioButton radioButton10;
		private RadioButton radioButton11;
		private TextBox passage_3_2_txt;
		private RadioButton radioButton12;
		private Label label94;
		private Label label19;
		private GroupBox passage_2_gb;
		private Label label30;
		private TextBox work_unit1_txt_2;
		private TextBox passage_2_3_txt;
		private TextBox passage_2_4_txt;
		private TextBox passage_2_adc_txt;
		private TextBox passage_2_05_txt;
		private RadioButton radioButton6;
		private RadioButton radioButton7;
		private TextBox passage_2_2_txt;
		private RadioButton radioButton8;
		private Label label93;
		private Label label18;
		private GroupBox passage_1_gb;
		private Label label29;
		private TextBox work_unit1_txt_1;
		private TextBox passage_1_3_txt;
		private TextBox passage_1_adc_txt;
		private TextBox passage_1_05_txt;
		private RadioButton radioButton3;
		private RadioButton radioButton1;
		private TextBox passage_1_2_txt;
		private RadioButton radioButton2;
		private TextBox passage_1_4_txt;
		private Label label92;
		private Label label9;
		private Panel panel4;
		private Label label8;
		private Label label7;
		private TextBox auto_read_proqty_txt;
		private TabPage Relay;
		private Label label3;
		private TextBox relay_delayed_txt;
		private Label label1;
		private Button relay_reversal_btn;
		private Button relay_close_btn;
		private Button relay_on_btn;
		private Panel panel6;
		private Label lb_status;
		private TextBox tb_status;
		private Button btn_resetstatu;
		private GroupBox com_gb;
		private Panel panel5;
		private ComboBox com_baudrate_set;
		private Button update_baudrate_btn;
		private TextBox tx_slave_set;
		private ComboBox cm_stopbit_set;
		private Label label17;
		private Button btn_reset;
		private ComboBox cm_databit_set;
		private Button btn_factory;
		private Label label15;
		private ComboBox cm_p_set;
		private Label label16;
		private Label label2;
		private Label label26;
		private Panel pn_infoshow;
		private Button read_ver_btn;
		private GroupBox groupBox1;
		private TextBox txt_series;
		private Label st;
		private TextBox tb_firm_modelnumber;
		private Label label14;
		private TextBox tb_product_type;
		private Label label13;
		private Panel panel1;
		private Label lb_cm;
		private ComboBox com_baudrate_show;
		private ComboBox comStopBits;
		private Label label12;
		private ComboBox comDataBits;
		private Label label11;
		private ComboBox comParityBits;
		private Label label10;
		private TextBox txt_slave;
		private Label bl_baudrate;
		private Label lb_addr;
		private ComboBox cm_serialport;
		private Button btn_con;
		private Panel set_p;
		private System.Windows.Forms.Timer auto_read_analog;
		private System.Windows.Forms.Timer timeout_info;
		private Label lb_analog_status;
		private Label label20;
		private Button calibration_btn;
		private Button stop_calibration_btn;
		private System.Windows.Forms.Timer cali_timer;
		private Label calibration_lb;
		private Label calibration_status;
		private Label lb_cali_statu_head;
		private TextBox save_url_txt;
		private Button save_record_btn;
		private Button btn_show_command_btn;
		private Button btn_setText_class;
		private TabPage Relay_up;
		private GroupBox groupBox2;
		private GroupBox groupBox3;
		private Label label28;
		private Button x1_btn;
		private Label label46;
		private Label label41;
		private Label label50;
		private Label label45;
		private Label label40;
		private Label label49;
		private Label label44;
		private Label label39;
		private Label label48;
		private Label label43;
		private Label label38;
		private Label label47;
		private Label label42;
		private Label label37;
		private Label label85;
		private Button x16_btn;
		private Button x11_btn;
		private Button x6_btn;
		private Button x15_btn;
		private Button x10_btn;
		private Button x5_btn;
		private Button x13_btn;
		private Button x12_btn;
		private Button x8_btn;
		private Button x7_btn;
		private Button x14_btn;
		private Button x3_btn;
		private Button x9_btn;
		private Button x2_btn;
		private Button x4_btn;
		private Label label82;
		private Label label66;
		private Label label81;
		private Label label80;
		private Label label52;
		private Button y17_btn;
		private Label label65;
		private Label label79;
		private Button y1_btn;
		private Label label78;
		private Label label64;
		private Label label77;
		private Label label51;
		private Button y20_btn;
		private Label label63;
		private Label label76;
		private Button y4_btn;
		private Button y18_btn;
		private Label label62;
		private Label label75;
		private Button y2_btn;
		private Button y25_btn;
		private Label label61;
		private Label label74;
		private Button y9_btn;
		private Button y19_btn;
		private Label label60;
		private Label label73;
		private Button y3_btn;
		private Button y30_btn;
		private Label label59;
		private Label label72;
		private Button y14_btn;
		private Button y23_btn;
		private Label label58;
		private Label label71;
		private Button y7_btn;
		private Button y24_btn;
		private Label label57;
		private Label label70;
		private Button y8_btn;
		private Button y28_btn;
		private Label label56;
		private Label label69;
		private Button y12_btn;
		private Button y29_btn;
		private Label label55;
		private Label label68;
		private Button y13_btn;
		private Button y21_btn;
		private Label label54;
		private Label label67;
		private Button y5_btn;
		private Button y26_btn;
		private Label label53;
		private Button y31_btn;
		private Button y10_btn;
		private Button y32_btn;
		private Button y15_btn;
		private Button y22_btn;
		private Button y16_btn;
		private Button y27_btn;
		private Button y6_btn;
		private Button y11_btn;
		private TextBox y16_delay_txt;
		private TextBox y15_delay_txt;
		private TextBox y14_delay_txt;
		private TextBox y13_delay_txt;
		private TextBox y12_delay_txt;
		private TextBox y11_delay_txt;
		private TextBox y10_delay_txt;
		private TextBox y9_delay_txt;
		private TextBox y8_delay_txt;
		private TextBox y7_delay_txt;
		private TextBox y6_delay_txt;
		private TextBox y5_delay_txt;
		private TextBox y4_delay_txt;
		private TextBox y3_delay_txt;
		private TextBox y2_delay_txt;
		private TextBox y1_delay_txt;
		private TextBox y32_delay_txt;
		private TextBox y31_delay_txt;
		private TextBox y30_delay_txt;
		private TextBox y29_delay_txt;
		private TextBox y28_delay_txt;
		private TextBox y27_delay_txt;
		private TextBox y26_delay_txt;
		private TextBox y25_delay_txt;
		private TextBox y24_delay_txt;
		private TextBox y23_delay_txt;
		private TextBox y22_delay_txt;
		private TextBox y21_delay_txt;
		private TextBox y20_delay_txt;
		private TextBox y19_delay_txt;
		private TextBox y18_delay_txt;
		private TextBox y17_delay_txt;

		public Form1()
		{
			this.InitializeComponent();
			// Only ports that exist when the form is built are listed; a port that appears later
			// is not added by this code.
			foreach (string port in SerialPort.GetPortNames())
			{
				cm_serialport.Items.Add(port);
			}
			IList<string> liBaudRate = new List<string>();
			liBaudRate.Add("1200");
			liBaudRate.Add("2400");
			liBaudRate.Add("4800");
			liBaudRate.Add("9600");
			liBaudRate.Add("14400");
			liBaudRate.Add("19200");
			liBaudRate.Add("38400");
			liBaudRate.Add("56000");
			liBaudRate.Add("57600");
			liBaudRate.Add("115200");
			liBaudRate.Add("128000");
			liBaudRate.Add("230400");
			liBaudRate.Add("256000");
			liBaudRate.Add("460800");
			liBaudRate.Add("921600");
			liBaudRate.Add("1024000");
			// The display combo and the set combo each get their own list instance. WinForms
			// combos bound to the same list under one BindingContext share a current position, so
			// selecting in one would move the other.
			this.com_baudrate_show.DataSource = liBaudRate;
			// 9600 is only the starting value; a saved com_baudrate_show entry further down
			// replaces it.
			this.com_baudrate_show.Text = "9600";
			IList<string> liBaudRate_set = new List<string>();
			liBaudRate_set.Add("1200");
			liBaudRate_set.Add("2400");
			liBaudRate_set.Add("4800");
			liBaudRate_set.Add("9600");
			liBaudRate_set.Add("14400");
			liBaudRate_set.Add("19200");
			liBaudRate_set.Add("38400");
			liBaudRate_set.Add("56000");
			liBaudRate_set.Add("57600");
			liBaudRate_set.Add("115200");
			liBaudRate_set.Add("128000");
			liBaudRate_set.Add("230400");
			liBaudRate_set.Add("256000");
			liBaudRate_set.Add("460800");
			liBaudRate_set.Add("921600");
			liBaudRate_set.Add("1024000");
			this.com_baudrate_set.DataSource = liBaudRate_set;
			// Settings file with one key:value pair per line, created along with its folder on
			// first run.
			string path = "C:\\dalvavik\\5802d_set.txt";
			if (!Directory.Exists("C:\\dalvavik"))
			{
				Directory.CreateDirectory("C:\\dalvavik");
			}
			// An empty file is created so the reader below always has a file to open; with no
			// lines, last_str stays empty and nothing is restored.
			if (!File.Exists(path))
			{
				FileStream fs1 = new FileStream(path, FileMode.Create, FileAccess.Write);
				fs1.Flush();
				fs1.Close();
			}
			string last_str = "";
			Dictionary<string, string> dict = new Dictionary<string, string>();
			try
			{
				StreamReader sr = new StreamReader(path, Encoding.UTF8);
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					last_str = line;
					// Splits at the first colon only, so a value may contain colons. For "a:b:c",
					// IndexOf gives 1, the key is "a" and the value is Substring(2, 5 - 1 - 1) =
					// "b:c". A line with no colon makes Substring(0, -1) throw, and a repeated key
					// makes Add throw. Either one ends the loop, and the pairs added before it are
					// kept.
					dict.Add(last_str.Substring(0, last_str.IndexOf(":")), last_str.Substring(last_str.IndexOf(":") + 1, last_str.Length - last_str.IndexOf(":") - 1));
				}
				sr.Close();
			}
			catch (Exception)
			{
			}
			// last_str holds the last line read, including one whose parsing threw, so any
			// non-empty line read turns on restoring. Keys absent from the dictionary come back as
			// null.
			if (!last_str.Equals(""))
			{
				dict.TryGetValue("cm_serialport", out var cm_serialport);
				dict.TryGetValue("com_baudrate_show", out var com_baudrate_show);
				dict.TryGetValue("comDataBits", out var comDataBits);
				dict.TryGetValue("comParityBits", out var comParityBits);
				dict.TryGetValue("comStopBits", out var comStopBits);
				dict.TryGetValue("txt_slave", out var txt_slave);
				dict.TryGetValue("work_unit1_txt_1", out var work_unit1_txt_1);
				dict.TryGetValue("work_unit1_txt_2", out var work_unit1_txt_2);
				dict.TryGetValue("work_unit1_txt_3", out var work_unit1_txt_3);
				dict.TryGetValue("work_unit1_txt_4", out var work_unit1_txt_4);
				dict.TryGetValue("work_unit1_txt_5", out var work_unit1_txt_5);
				dict.TryGetValue("work_unit1_txt_6", out var work_unit1_txt_6);
				dict.TryGetValue("work_unit1_txt_7", out var work_unit1_txt_7);
				dict.TryGetValue("work_unit1_txt_8", out var work_unit1_txt_8);
				dict.TryGetValue("passage_sel_1", out var passage_sel_1);
				dict.TryGetValue("passage_sel_2", out var passage_sel_2);
				dict.TryGetValue("passage_sel_3", out var passage_sel_3);
				dict.TryGetValue("passage_sel_4", out var passage_sel_4);
				dict.TryGetValue("passage_sel_5", out var passage_sel_5);
				dict.TryGetValue("passage_sel_6", out var passage_sel_6);
				dict.TryGetValue("passage_sel_7", out var passage_sel_7);
				dict.TryGetValue("passage_sel_8", out var passage_sel_8);
				// Selections are listed in the same order as the group boxes, so index j pairs
				// selection j with group box j.
				string[] sel = new string[8] { passage_sel_1, passage_sel_2, passage_sel_3, passage_sel_4, passage_sel_5, passage_sel_6, passage_sel_7, passage_sel_8 };
				GroupBox[] group = new GroupBox[8] { passage_1_gb, passage_2_gb, passage_3_gb, passage_4_gb, passage_5_gb, passage_6_gb, passage_7_gb, passage_8_gb };
				for (int j = 0; j < group.Length; j++)
				{
					// Missing or empty selections are skipped, which leaves that group box as it
					// was.
					if (sel[j] != null && !sel[j].Equals(""))
					{
						setPassageSel(group[j], sel[j]);
					}
				}
				// Unlike the selections, these are assigned even when the key was missing, so Text
				// receives null in that case.
				this.cm_serialport.Text = cm_serialport;
				this.com_baudrate_show.Text = com_baudrate_show;
				this.comDataBits.Text = comDataBits;
				this.comParityBits.Text = comParityBits;
				this.comStopBits.Text = comStopBits;
				this.txt_slave.Text = txt_slave;
				this.work_unit1_txt_1.Text = work_unit1_txt_1;
				this.work_unit1_txt_2.Text = work_unit1_txt_2;
				this.work_unit1_txt_3.Text = work_unit1_txt_3;
				this.work_unit1_txt_4.Text = work_unit1_txt_4;
				this.work_unit1_txt_5.Text = work_unit1_txt_5;
				this.work_unit1_txt_6.Text = work_unit1_txt_6;
				this.work_unit1_txt_7.Text = work_unit1_txt_7;
				this.work_unit1_txt_8.Text = work_unit1_txt_8;
			}
			this.btn_con.Focus();
			// Removing the page from TabPages keeps the object in the Relay_up field, so it can
			// still be added back.
			tabControl1.TabPages.Remove(Relay_up);  // 隐藏联动继电器
		}

		/// <summary>
		/// Toggles the connection based on conStatus. Opening builds the port from the combo texts,
		/// opens it, runs the device reads in a fixed order and starts the analog timer. Closing
		/// stops both timers and resets the device fields to placeholders. Any exception in either
		/// branch is caught and shown in a message box, with ex.Message as the caption.
		/// </summary>
		private void btn_con_Click(object sender, EventArgs e)
		{
			try
			{
				if (conStatus == 0)
				{
					// Parity, stop bits and data bits are set only when the text matches a listed
					// option. Any other text leaves the SerialPort defaults in place: no parity,
					// one stop bit and eight data bits.
					serialPort = new SerialPort(this.cm_serialport.Text);
					// Non-numeric baud text throws here before anything is opened, and conStatus
					// stays 0.
					serialPort.BaudRate = Convert.ToInt32(com_baudrate_show.Text);
					if (this.comParityBits.Text.Equals("NONE"))
					{
						serialPort.Parity = Parity.None;
					}
					else if (this.comParityBits.Text.Equals("ODD"))
					{
						serialPort.Parity = Parity.Odd;
					}
					else if (this.comParityBits.Text.Equals("EVEN"))
					{
						serialPort.Parity = Parity.Even;
					}
					if (this.comStopBits.Text.Equals("1"))
					{
						serialPort.StopBits = StopBits.One;
					}
					else if (this.comStopBits.Text.Equals("1.5"))
					{
						serialPort.StopBits = StopBits.OnePointFive;
					}
					else if (this.comStopBits.Text.Equals("2"))
					{
						serialPort.StopBits = StopBits.Two;
					}
					if (this.comDataBits.Text.Equals("7"))
					{
						serialPort.DataBits = 7;
					}
					else if (this.comDataBits.Text.Equals("8"))
					{
						serialPort.DataBits = 8;
					}
					else if (this.comDataBits.Text.Equals("9"))
					{
						serialPort.DataBits = 9;
					}
					serialPort.Handshake = Handshake.None;
					serialPort.RtsEnable = true;
					serialPort.Open();
					// Clears whatever is already in the receive buffer, so the first reads below
					// do not pick up stale bytes.
					serialPort.DiscardInBuffer();
					this.btn_con.Text = "关闭串口";
					this.btn_con.BackColor = Color.GreenYellow;
					this.conStatus = 1;
					// Always true at this point because conStatus was just set to 1. The reads run
					// in the order written, and the timer is started last.
					if (conStatus != 0)
					{
						read_ver_modbus();
						read_param_modbus();
						read_calibration();
						read_passage_k();
						read_passage_b();
						// Only enables the timer; the reads themselves start from
						// auto_read_analog_Tick.
						read_analog_qty_thread();
					}
				}
				else if (serialPort != null)
				{
					serialPort.DiscardInBuffer();
					serialPort.Close();
					this.btn_con.Text = "连接串口";
					this.btn_con.BackColor = Color.PeachPuff;
					conStatus = 0;
					// Stopping the timer keeps ticks from starting reads on a closed port.
					// cali_timer is stopped too, and the calibration buttons go back to their idle
					// state.
					this.auto_read_analog.Enabled = false;
					this.lb_analog_status.Visible = false;
					this.cali_timer.Enabled = false;
					this.calibration_btn.Enabled = true;
					this.stop_calibration_btn.Enabled = false;
					this.txt_series.Text = "...";
					this.tb_firm_modelnumber.Text = "...";
					// Combos go back to index 0 and the k and b boxes are cleared, so values from
					// the previous device stay hidden after disconnect.
					this.com_baudrate_set.SelectedIndex = 0;
					this.cm_databit_set.SelectedIndex = 0;
					this.cm_p_set.SelectedIndex = 0;
					this.cm_stopbit_set.SelectedIndex = 0;
					this.tx_slave_set.Text = "0";
					this.passage_1_k.Text = "";
					this.passage_2_k.Text = "";
					this.passage_3_k.Text = "";
					this.passage_4_k.Text = "";
					this.passage_5_k.Text = "";
					this.passage_6_k.Text = "";
					this.passage_7_k.Text = "";
					this.passage_8_k.Text = "";
					this.passage_1_b.Text = "";
					this.passage_2_b.Text = "";
					this.passage_3_b.Text = "";
					this.passage_4_b.Text = "";
					this.passage_5_b.Text = "";
					this.passage_6_b.Text = "";
					this.passage_7_b.Text = "";
					this.passage_8_b.Text = "";
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("连接异常", ex.Message);
			}
		}

		/// <summary>
		/// Starts periodic analog reads by enabling the timer and showing the status label; it
		/// creates no thread itself.
		/// </summary>
		public void read_analog_qty_thread()
		{
			auto_read_analog.Enabled = true;
			lb_analog_status.Visible = true;
		}

		/// <summary>
		/// Runs on the UI thread each time the timer fires. It disables itself when the port is
		/// closed or the seconds field is invalid. Otherwise it updates its own interval and hands
		/// the read to a new background thread.
		/// </summary>
		private void auto_read_analog_Tick(object sender, EventArgs e)
		{
			// Covers the case where conStatus dropped to 0 while the timer was still enabled.
			if (this.conStatus == 0)
			{
				this.lb_status.Text = "连接未打开";
				this.lb_status.ForeColor = Color.Red;
				this.auto_read_analog.Enabled = false;
				this.lb_analog_status.Visible = false;
				return;
			}
			int sec;
			try
			{
				// Empty text falls back to one second.
				if (this.auto_read_proqty_txt.Text.Equals(""))
				{
					sec = 1;
				}
				else
				{
					// Non-numeric or out-of-range text throws here, and the catch disables the
					// timer.
					sec = Convert.ToInt32(this.auto_read_proqty_txt.Text);
				}
				// Zero or negative values disable the timer and stop the periodic reads.
				if (sec < 1)
				{
					this.auto_read_analog.Enabled = false;
					this.lb_analog_status.Visible = false;
					MessageBox.Show("设置时间不能低于1");
					return;
				}
			}
			catch (Exception)
			{
				this.auto_read_analog.Enabled = false;
				this.lb_analog_status.Visible = false;
				MessageBox.Show("获取异常");
				return;
			}
			// A new value takes effect from the next tick, so editing the field changes the period
			// without a restart. For example, "5" gives 5 * 1000 = 5000 ms. The tick that applies
			// a new value has already fired at the old interval.
			this.auto_read_analog.Interval = sec * 1000;
			// The read runs off the UI thread so the form stays responsive. Marking the thread as
			// background lets the process exit without waiting for it.
			new Thread(read)
			{
				IsBackground = true
			}.Start();
		}
	}
}
