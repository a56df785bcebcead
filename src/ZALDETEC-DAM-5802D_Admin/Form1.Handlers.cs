/*
 * Implements the handler half of a Windows Forms admin tool that talks Modbus RTU over a serial
 * port to an eight-channel analog input and relay module. Each device command is built as a hex
 * string: slave address, function code, register address and count or data, then a Modbus CRC16.
 * The string is converted to bytes, sent, and the reply is accepted only if it has exactly the
 * expected length. send_modbus and read both lock serialPort, so polled analog reads and
 * button-driven commands do not interleave on the port. Buttons call stopCali before their
 * command, and the Modbus reply frames are decoded by get_reg and get_float. Closing the form
 * writes the connection and channel settings as key:value lines to a fixed text file.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace JalsaTo
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Reads 48 holding registers from 0x0060 (96 data bytes) and returns eight channel values
        /// as strings. The data holds three 32-byte blocks of eight floats, one block per range.
        /// Each channel takes its float from the block chosen by its group box's range. A reply of
        /// the wrong length returns a one-element array, which read treats as failure. The caller
        /// is expected to hold the serialPort lock.
        /// </summary>
        public string[] getPro()
        {
            String[] _return = new String[8] ;
            float val;

            String reg_count = "48";
            String slave_text = txt_slave.Text.PadLeft(2, '0');
            String func_code = "03";
            String reg_addr = "0060";

            // 48 becomes "0030", so the command body is slave, 03, 0060, 0030, followed by the
            // CRC.
            String reg_count_hex = reg_count == "" ? "0000" : int.Parse(reg_count).ToString("X").PadLeft(4, '0');
            String read_cmd = slave_text + func_code + reg_addr + reg_count_hex + CRC.ToModbusCRC16(slave_text + func_code + reg_addr + reg_count_hex);

            // Function 03 reply length: address, function and byte count (3 bytes), 48*2 data
            // bytes, then 2 CRC bytes, for 101 bytes in total.
            Int32 revLen = Convert.ToInt32(reg_count) * 2 + 5;//总接收数据量 
            show_debug_form.add_record(DateTime.Now.ToString() + "-TX:" + ByteArrayToHexString(FormatConvert.StrToHexByte(read_cmd)), 1);

            
            modbus.sendData(serialPort, FormatConvert.StrToHexByte(read_cmd), 0);
            byte[] rdbuffer = modbus.revData(serialPort, revLen);
            if (revLen != rdbuffer.Length)
            {
                return new String[1];
            }

            show_debug_form.add_record(DateTime.Now.ToString() + "-RX:" + ByteArrayToHexString(rdbuffer), 1);
            show_debug_form.add_record("", 1);

            // Copies only the 96 data bytes that follow the 3-byte header, so the indices below
            // count from the first data byte.
            byte[] value_buffer = new byte[96] ;
            for(int a = 0; a < 96; a ++)
            {
                value_buffer[a] = rdbuffer[a + 3];
            }

            GroupBox[] arry_gd = new GroupBox[8] {passage_1_gb ,passage_2_gb ,passage_3_gb ,passage_4_gb ,passage_5_gb ,passage_6_gb ,passage_7_gb ,passage_8_gb };
            int range_offset = 0;
            var vol_gb_val = 1;
            // getPassageVal only returns 1, 2 or 3, so one of the three branches always fills
            // _return[n].
            for (int n = 0; n < 8; n++)
            {
               
                vol_gb_val = this.getPassageVal(arry_gd[n]);
                if (vol_gb_val==1)
                {
                    range_offset = 0;
                    // Channel n's float occupies bytes 4n..4n+3 of its block and arrives low word
                    // first. Reordering to [4n+2, 4n+3, 4n, 4n+1] gives big-endian hex, which is
                    // parsed to a UInt32 and reinterpreted as a float. Example: for n=2 in range 2
                    // the offset is 32, so bytes 42, 43, 40 and 41 are read.
                    val = BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToUInt32(ByteArrayToHexStringTrim(new byte[] {
                        value_buffer[ (n + 1)*4- 2 + range_offset] ,
                        value_buffer[ (n + 1)*4 - 1 + range_offset],
                        value_buffer[ (n + 1)*4 - 4 + range_offset],
                        value_buffer[ (n + 1)*4 - 3 + range_offset]
                    }), 16)), 0);
                    _return[n] = val + "";
                }
                else if (vol_gb_val == 2)
                {
                    range_offset = 32;
                    val = BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToUInt32(ByteArrayToHexStringTrim(new byte[] {
                        value_buffer[ (n + 1)*4- 2 + range_offset] ,
                        value_buffer[ (n + 1)*4 - 1 + range_offset],
                        value_buffer[ (n + 1)*4 - 4 + range_offset],
                        value_buffer[ (n + 1)*4 - 3 + range_offset]
                    }), 16)), 0);
                    _return[n] = val + "";
                }
                else if (vol_gb_val == 3)
                {
                    range_offset = 64;
                    val = BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToUInt32(ByteArrayToHexStringTrim(new byte[] {
                        value_buffer[ (n + 1)*4- 2 + range_offset] ,
                        value_buffer[ (n + 1)*4 - 1 + range_offset],
                        value_buffer[ (n + 1)*4 - 4 + range_offset],
                        value_buffer[ (n + 1)*4 - 3 + range_offset]
                    }), 16)), 0);
                    _return[n] = val + "";
                }
            }
            return _return;
        }

        /// <summary>
        /// Marks relay buttons 0-7 as enabled in y_arr_statu and gives every enabled button, of all
        /// 32, the closed-switch image. Entries 8-31 keep whatever values they already had.
        /// </summary>
        public void setInitStatu()
        {
            Button[] btn = new Button[32] {y1_btn, y2_btn, y3_btn,y4_btn,y5_btn,y6_btn,y7_btn,y8_btn,y9_btn,y10_btn,
                y11_btn,y12_btn,y13_btn,y14_btn,y15_btn,y16_btn,y17_btn,y18_btn,y19_btn,y20_btn,y21_btn,y22_btn,
                y23_btn,y24_btn,y25_btn,y26_btn,y27_btn,y28_btn,y29_btn,y30_btn,y31_btn,y32_btn
            };
            y_arr_statu[0] = 1;
            y_arr_statu[1] = 1;
            y_arr_statu[2] = 1;
            y_arr_statu[3] = 1;
            y_arr_statu[4] = 1;
            y_arr_statu[5] = 1;
            y_arr_statu[6] = 1;
            y_arr_statu[7] = 1;
            for (var a = 0; a < 32; a ++)
            {
                if (y_arr_statu[a] == 1)
                {
                    btn[a].BackgroundImage = global::JalsaTo.Properties.Resources.switch_close;
                }
            }
            
        }

        /// <summary>
        /// Starts a thread running dowork. The loop in dowork has no exit condition, so that thread
        /// keeps writing to the console about once a millisecond.
        /// </summary>
        public void testThread()
        {
            Thread thread = new Thread(this.dowork);
            thread.Start();
        }

        public void dowork()
        {
            while (true)
            {
                Thread.Sleep(1);
                Console.WriteLine("工作中");
            }
        }

        /// <summary>
        /// Halts calibration polling by disabling cali_timer, and puts the calibration buttons and
        /// labels back in their idle state. Command buttons call this first, so calibration reads
        /// do not run alongside their command.
        /// </summary>
        public void stopCali()
        {
            cali_timer.Enabled = false;
            calibration_btn.Enabled = true;
            stop_calibration_btn.Enabled = false;
            stop_calibration_btn.BackColor = System.Drawing.Color.Gainsboro;
            this.lb_cali_statu_head.Visible = false;
            this.calibration_status.Visible = false;
        }

        /// <summary>
        /// Restarts analog polling only when the analog collection tab is the one showing.
        /// </summary>
        public void recoveryReadVal()
        {
            if (tabControl1.SelectedTab.Name.Equals("Analog_Qty_Collection"))
            {
                auto_read_analog.Enabled = true;
                lb_analog_status.Visible = true;
            }
        }
        //根据gb，设置gb内的 radio button选中
        public int setPassageSel(GroupBox gb, String sel_text)
        {
            // Result is 1 if any radio button tagged "passage" in the group has text equal to
            // sel_text (it is checked), and 0 if none matches.
            int result = 0;
            for (int n = 0; n < gb.Controls.Count; n++)
            {
                Control control = gb.Controls[n];
                if (control != null && control.Tag != null && control.Tag.ToString().Equals("passage"))
                {
                    RadioButton a = gb.Controls[n] as RadioButton;
                    if (control.Text.Equals(sel_text))
                    {
                        a.Checked = true;
                        result = 1;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Maps the checked "passage" radio button in the group box to a range index of 1, 2 or 3.
        /// If several are checked, the last one in control order wins. Any text that matches none
        /// of the three labels, including no checked button, yields 1.
        /// </summary>
        public int getPassageVal(GroupBox gb)
        {
            Control control = null;
            String val = " ";
            int result = 1;
            for (int n = 0; n < gb.Controls.Count; n++)
            {
                control = gb.Controls[n];
                if (control != null)
                {
                    if (control.Tag != null && control.Tag.ToString().Equals("passage"))
                    {
                        RadioButton a = gb.Controls[n] as RadioButton;
                        if (a.Checked)
                        {
                            val = control.Text;
                        }
                    }
                }
            }
            if (val.Equals("0~5V:"))
            {
                result = 1;
            }
            else if (val.Equals("0~10V："))
            {
                result = 2;
            }
            else if (val.Equals("0~20mA："))
            {
                result = 3;
            }
            return result;
        }

        /// <summary>
        /// Blanks every TextBox tagged "passagetext" in the group, so read can show the new value
        /// only in the current range's box.
        /// </summary>
        public void clearPassageVal(GroupBox gb)
        {
            Control control = null;
            for (int n = 0; n < gb.Controls.Count; n++)
            {
                control = gb.Controls[n];
                if (control != null && control.Tag != null && control.Tag.ToString().Equals("passagetext"))
                {
                    TextBox textbox = gb.Controls[n] as TextBox;
                    textbox.Text = "";
                }
            }
        }

        /// <summary>
        /// Stops the analog polling timer and hides its status label, which calibration_data does
        /// on every calibration tick.
        /// </summary>
        public void setControlDisable()
        {
            auto_read_analog.Enabled = false;
            lb_analog_status.Visible = false;
        }

        public void setDefaultColor()
        {
            // Invoke runs the recolouring on the thread that owns the form and waits for it to
            // finish, so this can be called from a non-UI thread once the handle exists.
            this.Invoke(new EventHandler(delegate
            {
                passage_1_adc_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_2_adc_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_3_adc_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_4_adc_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_5_adc_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_6_adc_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_7_adc_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_8_adc_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_1_05_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_2_05_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_3_05_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_4_05_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_5_05_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_6_05_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_7_05_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_8_05_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_1_2_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_2_2_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_3_2_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_4_2_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_5_2_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_6_2_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_7_2_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_8_2_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_1_3_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_2_3_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_3_3_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_4_3_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_5_3_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_6_3_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_7_3_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_8_3_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_1_4_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_2_4_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_3_4_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_4_4_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_5_4_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_6_4_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_7_4_txt.BackColor = System.Drawing.Color.WhiteSmoke;
                passage_8_4_txt.BackColor = System.Drawing.Color.WhiteSmoke;
            }));
        }

        /// <summary>
        /// Waits mm milliseconds while pumping messages with Application.DoEvents, so the window
        /// keeps repainting. Other queued events, such as clicks or timer ticks, may run inside
        /// this call. A zero or negative mm returns at once.
        /// </summary>
        public static void Delay(int mm)
        {
            DateTime current = DateTime.Now;
            while (current.AddMilliseconds(mm) > DateTime.Now)
            {
                Application.DoEvents();
            }
        }
        // ascii 转16进制字符串  
        public static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0') + " ");
            }
            return sb.ToString().ToUpper();
        }
        /// <summary>
        /// Same as ByteArrayToHexString but without separators, so {0x3F, 0x80} gives "3F80".
        /// get_float and getPro parse this result as a base-16 number.
        /// </summary>
        public static string ByteArrayToHexStringTrim(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString().ToUpper();
        }
        //计算校验字节(求取字节之和的末字节（只取最后八位二进制数）)  
        public byte GetVerifyCodeByte(byte[] bytes)
        {
            int sum = 0;
            foreach (byte b in bytes)
            {
                sum += b;
            }
            return (byte)(sum % 256);
        }

        public void save_record_localurl(String content, String fileurl)
        {
            // Both branches open with FileMode.Create, so an existing file is always replaced
            // rather than appended. A new file gets the raw content in Encoding.Default. An
            // existing file is rewritten through a StreamWriter, which encodes in UTF-8 and adds a
            // trailing newline.
            if (!File.Exists(fileurl))
            {
                FileStream fso = new FileStream(fileurl, FileMode.Create, FileAccess.Write);
                Byte[] ss = System.Text.Encoding.Default.GetBytes(content);
                fso.Write(ss, 0, ss.Length);
                fso.Flush();
                fso.Close();
            }
            else
            {
                FileStream fso = new FileStream(fileurl, FileMode.Create, FileAccess.Write);
                StreamWriter sw_save = new StreamWriter(fso);
                sw_save.WriteLine(content);
                sw_save.Close();
                fso.Close();
            }
        }

        /// <summary>
        /// Reads device identity registers and then communication parameters. Each read reports its
        /// own failure through show_status and returns early.
        /// </summary>
        private void read_ver_btn_Click(object sender, EventArgs e)
        {
            this.stopCali();
            read_ver_modbus();
            read_param_modbus();
        }
        /// <summary>
        /// Used as a one-shot timer that stop_calibration_btn_Click starts. It disables itself,
        /// clears the calibration message, and resumes analog polling if the analog tab is showing.
        /// </summary>
        private void timeout_info_Tick(object sender, EventArgs e)
        {
            timeout_info.Interval = 1000;
            timeout_info.Enabled = false;
            calibration_status.Text = "";
            calibration_status.Visible = false;
            this.recoveryReadVal();
        }

        /// <summary>
        /// Stops polling, then saves connection fields, per-channel units, range labels and slave
        /// address as newline-separated key:value lines. The folder is created if missing, and the
        /// file is overwritten each time, because FileMode.Create is used in both branches.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.auto_read_analog.Enabled = false;
            this.lb_analog_status.Visible = false;

            String[] gbVol = new String[8];
            GroupBox[] gbarry = new GroupBox[8] { passage_1_gb, passage_2_gb, passage_3_gb, passage_4_gb, passage_5_gb, passage_6_gb, passage_7_gb, passage_8_gb };
            int result = 0;
            // Turns each channel's range index back into its radio-button label for saving.
            for (int iv = 0; iv < 8; iv++)
            {
                result = getPassageVal(gbarry[iv]);
                if (result == 1)
                {
                    gbVol[iv] = "0~5V：";
                }
                else if (result == 2)
                {
                    gbVol[iv] = "0~10V：";
                }
                else if (result == 3)
                {
                    gbVol[iv] = "0~20mA：";
                }
            }
            String content_save = "cm_serialport:" + cm_serialport.Text+ "\ncom_baudrate_show:" + com_baudrate_show.Text
                + "\ncomDataBits:" + comDataBits.Text + "\ncomParityBits:" + comParityBits.Text + "\ncomStopBits:" + comStopBits.Text
                + "\nwork_unit1_txt_1:" + work_unit1_txt_1.Text + "\nwork_unit1_txt_2:" + work_unit1_txt_2.Text + "\nwork_unit1_txt_3:" + work_unit1_txt_3.Text + "\nwork_unit1_txt_4:" + work_unit1_txt_4.Text
                + "\nwork_unit1_txt_5:" + work_unit1_txt_5.Text + "\nwork_unit1_txt_6:" + work_unit1_txt_6.Text + "\nwork_unit1_txt_7:" + work_unit1_txt_7.Text + "\nwork_unit1_txt_8:" + work_unit1_txt_8.Text
                + "\npassage_sel_1:" + gbVol[0] + "\npassage_sel_2:" + gbVol[1] + "\npassage_sel_3:" + gbVol[2] + "\npassage_sel_4:" + gbVol[3]
                + "\npassage_sel_5:" + gbVol[4] + "\npassage_sel_6:" + gbVol[5] + "\npassage_sel_7:" + gbVol[6] + "\npassage_sel_8:" + gbVol[7]
                + "\ntxt_slave:" + txt_slave.Text;
            if (!Directory.Exists("C:\\dalvavik"))
            {
                Directory.CreateDirectory("C:\\dalvavik");
            }
            if (!File.Exists("C:\\dalvavik\\5802d_set.txt"))
            {
                FileStream fso = new FileStream("C:\\dalvavik\\5802d_set.txt", FileMode.Create, FileAccess.Write);
                StreamWriter sw_save = new StreamWriter(fso);
                sw_save.Write(content_save);
                sw_save.Flush();
                fso.Flush();
                fso.Close();
            }
            else
            {
                FileStream fso = new FileStream("C:\\dalvavik\\5802d_set.txt", FileMode.Create, FileAccess.Write);
                StreamWriter sw_save = new StreamWriter(fso);
                sw_save.WriteLine(content_save);
                sw_save.Close();
                fso.Close();
            }
        }

        /// <summary>
        /// Reads the eight k floats, then the eight b floats, into their textboxes.
        /// </summary>
        private void btn_get_pr_k_Click(object sender, EventArgs e)
        {
            this.stopCali();
            read_passage_k();
            read_passage_b();
        }

        private void save_passage_parm_btn_Click(object sender, EventArgs e)
        {
            this.stopCali();
            save_passage();
        }

        private void btn_reset_Click(object sender, EventArgs e)
        {
            this.stopCali();
            reset_modbus();
        }

        private void btn_factory_Click(object sender, EventArgs e)
        {
            this.stopCali();
            recovery();
        }

        /// <summary>
        /// Writes the serial parameters, then the slave address, as two separate commands. If both
        /// succeed, the address message is the one left on screen.
        /// </summary>
        private void update_baudrate_btn_Click(object sender, EventArgs e)
        {
            this.stopCali();
            update_baudrate();
            update_addr();
        }

        private void auto_read_proqty_txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Key 8 is Backspace, so only decimal digits and deletion reach the textbox.
            if ((!char.IsDigit(e.KeyChar)) && (e.KeyChar != 8))
            {
                e.Handled = true;
            }
        }

        private void tx_slave_set_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Lets only decimal digits and Backspace through.
            if (e.KeyChar != 8 && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void relay_on_btn_Click(object sender, EventArgs e)
        {
            this.stopCali();
            relay_open();
        }

        private void relay_close_btn_Click(object sender, EventArgs e)
        {
            this.stopCali();
            relay_close();
        }

        private void relay_reversal_btn_Click(object sender, EventArgs e)
        {
            this.stopCali();
            relay_reversal();
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A conStatus of 0 leaves polling and labels untouched when tabs change.
            if (conStatus == 0)
            {
                return;
            }
            String tag = tabControl1.SelectedTab.Name;
            if (tag.Equals("Analog_Qty_Collection"))
            {
                auto_read_analog.Enabled = true;
                lb_analog_status.Visible = true;
            }
            else if (tag.Equals("Relay_up"))
            {
                lb_status.Text = "";
                auto_read_analog.Enabled = false;
                lb_analog_status.Visible = false;
                setInitStatu();
            }
            else
            {
                lb_status.Text = "";
                auto_read_analog.Enabled = false;
                lb_analog_status.Visible = false;
            }
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            if (conStatus == 0)
            {
                return;
            }
            // Minimizing stops both polling and calibration. Restoring to Normal resumes only
            // analog polling, and only on the analog tab. Maximized matches neither branch and
            // changes nothing.
            if (this.WindowState == FormWindowState.Minimized)
            {
                if (this.auto_read_analog.Enabled)
                {
                    this.auto_read_analog.Enabled = false;
                    this.lb_analog_status.Visible = false;
                }
                this.stopCali();
            }
            else if (this.WindowState == FormWindowState.Normal)
            {
                if (tabControl1.SelectedTab.Name.Equals("Analog_Qty_Collection"))
                {
                    this.auto_read_analog.Enabled = true;
                    this.lb_analog_status.Visible = true;
                }
            }
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        private void calibration_btn_Click(object sender, EventArgs e)
        {
            // Refuses to start while conStatus is 0. Otherwise it swaps the button states and
            // enables cali_timer, whose ticks call calibration_data.
            if (conStatus == 0)
            {
                lb_status.Text = "连接未打开";
                lb_status.ForeColor = System.Drawing.Color.Red;
                return;
            }

            this.calibration_btn.Enabled = false;
            this.stop_calibration_btn.Enabled = true;
            this.stop_calibration_btn.BackColor = System.Drawing.Color.LightYellow;
            this.stop_calibration_btn.Focus();
            this.calibration_status.Text = "状态：校准中。。。";
            this.calibration_status.ForeColor = System.Drawing.Color.Blue;
            this.calibration_status.Visible = true;
            this.lb_analog_status.Visible = false;
            this.lb_cali_statu_head.Visible = false;
            cali_timer.Enabled = true;
        }

        private void cali_timer_Tick(object sender, EventArgs e)
        {
            calibration_data();
        }

        private void stop_calibration_btn_Click(object sender, EventArgs e)
        {
            // Like stopCali, but it also starts timeout_info, whose tick clears the status and
            // resumes analog reading.
            cali_timer.Enabled = false;
            calibration_btn.Enabled = true;
            this.stop_calibration_btn.Enabled = false;
            this.stop_calibration_btn.BackColor = System.Drawing.Color.Gainsboro;
            this.calibration_status.Visible = false;
            this.lb_cali_statu_head.Visible = false;
            timeout_info.Enabled = true;
        }

        private void calibration_status_Click(object sender, EventArgs e)
        {

        }
        private void save_record_btn_Click(object sender, EventArgs e)
        {
            // Any exception from writing the debug log to the path in save_url_txt is shown in the
            // status label instead of being thrown.
            try
            {
                save_record_localurl(show_debug_form.get_record(), save_url_txt.Text);
                show_status("保存记录成功", System.Drawing.Color.Green);
            }
            catch (Exception ex)
            {
                show_status("保存记录失败：" + ex.Message, System.Drawing.Color.Red);
            }
        }

        private void btn_show_command_btn_Click(object sender, EventArgs e)
        {
            if (conStatus == 0)
            {
                System.Windows.Forms.MessageBox.Show("连接未打开");
                return;
            }
            // Any open debug window is closed and replaced, so send_modbus and getPro log to the
            // newest instance.
            if (this.show_debug_form != null)
            {
                this.show_debug_form.Close();
            }
            this.show_debug_form = new showDebug_form();
            show_debug_form.Show();
        }

        private void btn_setText_class_Click(object sender, EventArgs e)
        {
            new Controller_Test().setControl(save_url_txt);
        }

        /// <summary>
        /// Finds the index of the clicked button among the 32; if it is not found, the index stays
        /// 0. When that relay slot is enabled, it flips y_arr between 0 and 1 and swaps the image.
        /// No Modbus command is sent here.
        /// </summary>
        private void y_btn_Click(object sender, EventArgs e)
        {
            Button[] btn = new Button[32] {y1_btn, y2_btn, y3_btn,y4_btn,y5_btn,y6_btn,y7_btn,y8_btn,y9_btn,y10_btn,
                            y11_btn,y12_btn,y13_btn,y14_btn,y15_btn,y16_btn,y17_btn,y18_btn,y19_btn,y20_btn,y21_btn,y22_btn,
                        y23_btn,y24_btn,y25_btn,y26_btn,y27_btn,y28_btn,y29_btn,y30_btn,y31_btn,y32_btn
                        };
            Button _this = (Button)sender;

            var _this_index = 0;
            for (var a = 0; a < btn.Length; a ++)
            {
                if (btn[a] == _this)
                {
                    _this_index = a;
                    break;
                }
            }
            if (y_arr_statu[_this_index] == 1)
            {
                if (y_arr[_this_index] == 0)
                {
                    y_arr[_this_index] = 1;
                    _this.BackgroundImage = global::JalsaTo.Properties.Resources.switch_open1;
                }
                else
                {
                    y_arr[_this_index] = 0;
                    _this.BackgroundImage = global::JalsaTo.Properties.Resources.switch_close;
                }
            }
        }

        private void auto_read_proqty_txt_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shows text in lb_status in the given colour. Callers use green for success and red for
        /// failure.
        /// </summary>
        public void show_status(String text, System.Drawing.Color color)
        {
            lb_status.Text = text;
            lb_status.ForeColor = color;
        }

        // 加上地址和CRC发送一条命令并接收回复，未连接、异常或回复长度不对时返回null
        public byte[] send_modbus(String cmd, int revLen)
        {
            if (conStatus == 0)
            {
                show_status("连接未打开", System.Drawing.Color.Red);
                return null;
            }
            byte[] rdbuffer;
            try
            {
                cmd = txt_slave.Text.PadLeft(2, '0') + cmd;
                byte[] cmd_byte = FormatConvert.StrToHexByte(cmd + CRC.ToModbusCRC16(cmd));
                // The lock covers the send and the receive together, so a timer-driven read cannot
                // slip its frame between this command and its reply.
                lock (serialPort)
                {
                    show_debug_form.add_record(DateTime.Now.ToString() + "-TX:" + ByteArrayToHexString(cmd_byte), 1);
                    modbus.sendData(serialPort, cmd_byte, 0);
                    rdbuffer = modbus.revData(serialPort, revLen);
                }
            }
            catch (Exception ex)
            {
                show_status("通讯异常：" + ex.Message, System.Drawing.Color.Red);
                return null;
            }
            if (revLen != rdbuffer.Length)
            {
                show_status("设备无应答", System.Drawing.Color.Red);
                return null;
            }
            show_debug_form.add_record(DateTime.Now.ToString() + "-RX:" + ByteArrayToHexString(rdbuffer), 1);
            show_debug_form.add_record("", 1);
            return rdbuffer;
        }

        // 03回复中的第n个寄存器
        public static int get_reg(byte[] rdbuffer, int n)
        {
            return rdbuffer[3 + n * 2] * 256 + rdbuffer[4 + n * 2];
        }

        // 03回复中的第n个浮点数，低字在前
        public static float get_float(byte[] rdbuffer, int n)
        {
            int i = 3 + n * 4;
            return BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToUInt32(ByteArrayToHexStringTrim(new byte[] {
                rdbuffer[i + 2], rdbuffer[i + 3], rdbuffer[i], rdbuffer[i + 1] }), 16)), 0);
        }

        /// <summary>
        /// Runs getPro under the serialPort lock, then uses Invoke to write the results on the
        /// form's thread. On success it clears the range boxes and puts each value in the channel's
        /// general box and in the box for its current range. Exceptions are posted to the status
        /// label with BeginInvoke, but only if the window handle still exists.
        /// </summary>
        public void read()
        {
            try
            {
                String[] val;
                lock (serialPort)
                {
                    val = getPro();
                }
                this.Invoke(new EventHandler(delegate
                {
                    // A one-element array is getPro's signal that the reply length was wrong.
                    if (val.Length == 1)
                    {
                        show_status("读取失败，设备无应答", System.Drawing.Color.Red);
                        return;
                    }
                    GroupBox[] gb = new GroupBox[8] { passage_1_gb, passage_2_gb, passage_3_gb, passage_4_gb, passage_5_gb, passage_6_gb, passage_7_gb, passage_8_gb };
                    TextBox[] txt_4 = new TextBox[8] { passage_1_4_txt, passage_2_4_txt, passage_3_4_txt, passage_4_4_txt,
                        passage_5_4_txt, passage_6_4_txt, passage_7_4_txt, passage_8_4_txt };
                    TextBox[,] txt_val = new TextBox[8, 3] { { passage_1_05_txt, passage_1_2_txt, passage_1_3_txt },
                        { passage_2_05_txt, passage_2_2_txt, passage_2_3_txt }, { passage_3_05_txt, passage_3_2_txt, passage_3_3_txt },
                        { passage_4_05_txt, passage_4_2_txt, passage_4_3_txt }, { passage_5_05_txt, passage_5_2_txt, passage_5_3_txt },
                        { passage_6_05_txt, passage_6_2_txt, passage_6_3_txt }, { passage_7_05_txt, passage_7_2_txt, passage_7_3_txt },
                        { passage_8_05_txt, passage_8_2_txt, passage_8_3_txt } };
                    for (int n = 0; n < 8; n++)
                    {
                        clearPassageVal(gb[n]);
                        txt_4[n].Text = val[n];
                        // getPassageVal returns 1-3, so subtracting 1 selects the 0~5V, 0~10V or
                        // 0~20mA column of txt_val.
                        txt_val[n, getPassageVal(gb[n]) - 1].Text = val[n];
                    }
                }));
            }
            catch (Exception ex)
            {
                if (this.IsHandleCreated)
                {
                    this.BeginInvoke(new EventHandler(delegate
                    {
                        show_status("读取异常：" + ex.Message, System.Drawing.Color.Red);
                    }));
                }
            }
        }

        public void read_ver_modbus()
        {
            // Reads 3 registers from 0x0000, so the reply is 3 + 3*2 + 2 = 11 bytes.
            byte[] rdbuffer = send_modbus("0300000003", 11);
            if (rdbuffer == null)
            {
                return;
            }
            tb_product_type.Text = get_reg(rdbuffer, 0).ToString();
            txt_series.Text = get_reg(rdbuffer, 1).ToString();
            tb_firm_modelnumber.Text = get_reg(rdbuffer, 2).ToString();
            show_status("读取设备信息成功", System.Drawing.Color.Green);
        }

        // 通讯参数（波特率、数据位、校验、停止位的序号）和地址
        public void read_param_modbus()
        {
            // Reads 5 registers from 0x0010, so the reply is 3 + 5*2 + 2 = 15 bytes. The first
            // four are combo-box indices and the fifth is the slave address, shown as two hex
            // digits (10 becomes "0A").
            byte[] rdbuffer = send_modbus("0300100005", 15);
            if (rdbuffer == null)
            {
                return;
            }
            com_baudrate_set.SelectedIndex = get_reg(rdbuffer, 0);
            cm_databit_set.SelectedIndex = get_reg(rdbuffer, 1);
            cm_p_set.SelectedIndex = get_reg(rdbuffer, 2);
            cm_stopbit_set.SelectedIndex = get_reg(rdbuffer, 3);
            tx_slave_set.Text = get_reg(rdbuffer, 4).ToString("X2");
        }

        public void read_calibration()
        {
            // Reads 8 registers from 0x0050 (3 + 16 + 2 = 21 bytes), one raw value per channel.
            byte[] rdbuffer = send_modbus("0300500008", 21);
            if (rdbuffer == null)
            {
                return;
            }
            TextBox[] txt_adc = new TextBox[8] { passage_1_adc_txt, passage_2_adc_txt, passage_3_adc_txt, passage_4_adc_txt,
                passage_5_adc_txt, passage_6_adc_txt, passage_7_adc_txt, passage_8_adc_txt };
            for (int n = 0; n < 8; n++)
            {
                txt_adc[n].Text = get_reg(rdbuffer, n).ToString();
            }
        }

        public TextBox[] get_passage_k()
        {
            return new TextBox[8] { passage_1_k, passage_2_k, passage_3_k, passage_4_k, passage_5_k, passage_6_k, passage_7_k, passage_8_k };
        }

        public TextBox[] get_passage_b()
        {
            return new TextBox[8] { passage_1_b, passage_2_b, passage_3_b, passage_4_b, passage_5_b, passage_6_b, passage_7_b, passage_8_b };
        }

        public void read_passage_k()
        {
            read_passage_float("0030", get_passage_k());
        }

        public void read_passage_b()
        {
            read_passage_float("0040", get_passage_b());
        }

        public void read_passage_float(String reg_addr, TextBox[] txt)
        {
            // Reads 0x10 = 16 registers, so the reply is 3 + 32 + 2 = 37 bytes. That gives eight
            // floats, two registers each, starting at reg_addr.
            byte[] rdbuffer = send_modbus("03" + reg_addr + "0010", 37);
            if (rdbuffer == null)
            {
                return;
            }
            for (int n = 0; n < 8; n++)
            {
                txt[n].Text = get_float(rdbuffer, n) + "";
            }
        }

        // k写入0x0030，b写入0x0040，浮点数低字在前
        public void save_passage()
        {
            // Every textbox is converted before anything is sent, so a non-numeric entry aborts
            // with no write at all.
            String[] data = new String[2] { "", "" };
            TextBox[][] txt = new TextBox[2][] { get_passage_k(), get_passage_b() };
            try
            {
                for (int i = 0; i < 2; i++)
                {
                    foreach (TextBox box in txt[i])
                    {
                        // The float's bit pattern is taken as 8 hex digits and the halves are
                        // swapped to put the low word first. Example: 1.0 gives "3F800000", which
                        // becomes "00003F80".
                        String hex = BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToSingle(box.Text)), 0).ToString("X8");
                        data[i] += hex.Substring(4, 4) + hex.Substring(0, 4);
                    }
                }
            }
            catch (Exception)
            {
                show_status("k、b必须是数字", System.Drawing.Color.Red);
                return;
            }
            // Function 10 writes 0x10 registers with a byte count of 0x20 (32 bytes) at 0x0030 for
            // k and 0x0040 for b. The reply echoes address and count in 8 bytes. Because of &&, b
            // is written only if the k write succeeded.
            if (send_modbus("1000300010" + "20" + data[0], 8) != null && send_modbus("1000400010" + "20" + data[1], 8) != null)
            {
                show_status("保存k、b成功", System.Drawing.Color.Green);
            }
        }

        public void update_baudrate()
        {
            // Each combo-box index becomes one 4-digit register value. Example: indices 3, 0, 0, 0
            // give "0003000000000000".
            String data = com_baudrate_set.SelectedIndex.ToString("X4") + cm_databit_set.SelectedIndex.ToString("X4")
                + cm_p_set.SelectedIndex.ToString("X4") + cm_stopbit_set.SelectedIndex.ToString("X4");
            // Function 10 writing 4 registers at 0x0010 with a byte count of 8. The reply is 8
            // bytes.
            if (send_modbus("100010000408" + data, 8) != null)
            {
                show_status("写入通讯参数成功，复位后生效", System.Drawing.Color.Green);
            }
        }

        public void update_addr()
        {
            String addr;
            try
            {
                // The text is read as hex, so "0A" becomes 10 and then "000A". Empty or invalid
                // text fails here before anything is sent.
                addr = Convert.ToInt32(tx_slave_set.Text, 16).ToString("X4");
            }
            catch (Exception)
            {
                show_status("地址格式错误", System.Drawing.Color.Red);
                return;
            }
            // Function 06 writes the single register 0x0014. The device echoes the request in 8
            // bytes.
            if (send_modbus("060014" + addr, 8) != null)
            {
                show_status("写入通讯参数和地址成功，复位后生效", System.Drawing.Color.Green);
            }
        }

        public void reset_modbus()
        {
            // Writes 1 to register 0x0020; recovery writes 2 to the same register.
            if (send_modbus("0600200001", 8) != null)
            {
                show_status("复位成功", System.Drawing.Color.Green);
            }
        }

        public void recovery()
        {
            if (send_modbus("0600200002", 8) != null)
            {
                show_status("已恢复出厂设置", System.Drawing.Color.Green);
            }
        }

        public void relay_open()
        {
            // Function 05 on coil 0: FF00 switches it on and 0000 switches it off, and both echo
            // in 8 bytes.
            if (send_modbus("050000FF00", 8) != null)
            {
                show_status("继电器已打开", System.Drawing.Color.Green);
            }
        }

        public void relay_close()
        {
            if (send_modbus("0500000000", 8) != null)
            {
                show_status("继电器已关闭", System.Drawing.Color.Green);
            }
        }

        // 读取继电器状态后取反，有延时则延时后恢复原状态
        public void relay_reversal()
        {
            // An empty delay field means 0, so the relay is flipped with no restore.
            int delay = 0;
            try
            {
                if (!relay_delayed_txt.Text.Equals(""))
                {
                    delay = Convert.ToInt32(relay_delayed_txt.Text);
                }
            }
            catch (Exception)
            {
                show_status("延时必须是数字", System.Drawing.Color.Red);
                return;
            }
            // Function 01 reads 1 coil. The reply is address, function, byte count, one data byte
            // and CRC, which is 6 bytes.
            byte[] rdbuffer = send_modbus("0100000001", 6);
            if (rdbuffer == null)
            {
                return;
            }
            // Bit 0 of the data byte is coil 0. Example: if it is on, first is "FF00", "0000" is
            // written now, and "FF00" is written back after the delay.
            String first = (rdbuffer[3] & 1) == 1 ? "FF00" : "0000";
            if (send_modbus("050000" + (first.Equals("FF00") ? "0000" : "FF00"), 8) == null)
            {
                return;
            }
            show_status("继电器已翻转", System.Drawing.Color.Green);
            if (delay > 0)
            {
                // Delay keeps pumping UI messages while it waits. A delay of zero or below skips
                // the restore.
                Delay(delay);
                if (send_modbus("050000" + first, 8) != null)
                {
                    show_status("继电器已翻转，延时后已恢复", System.Drawing.Color.Green);
                }
            }
        }

        /// <summary>
        /// Runs on each cali_timer tick. It keeps analog polling off so only calibration reads use
        /// the port, then refreshes the raw channel values.
        /// </summary>
        public void calibration_data()
        {
            setControlDisable();
            read_calibration();
        }

        /// <summary>
        /// Standard Forms disposal: the designer's components container is released only on
        /// explicit disposal, then the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
