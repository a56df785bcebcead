/*
 * xUnit tests that drive Form1 end to end through a Rig. Each test opens a fresh form wired to a
 * Python script over a link file, edits fields, clicks buttons and reads controls by their private
 * field names, then checks the form's texts and the lines the script prints. Rig.wait pumps window
 * messages, so the form's timers and BeginInvoke callbacks run on the test thread while a test
 * waits. The last test calls the CRC and hex helpers directly.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace JalsaTo.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// True when text parses as a double within 0.001 of value; the tolerance absorbs rounding
        /// of readings such as 2048 / 4095 × 5 = 2.50061.
        /// </summary>
        static bool near(String text, double value)
        {
            double parsed;
            return double.TryParse(text, out parsed) && Math.Abs(parsed - value) < 0.001;
        }

        [Fact]
        public void Settings_are_kept_from_closing_to_the_next_start()
        {
            // Unconnected form with address 0A; the test checks that closing and reopening keeps
            // channel 2's chosen range and unit, the port and the address.
            using (Rig rig = new Rig(false, "0A"))
            {
                rig.get<RadioButton>("radioButton7").Checked = true;
                rig.get<TextBox>("work_unit1_txt_2").Text = "MPa";
                Exception crash = null;
                // Exceptions on the UI thread during Close land in crash through
                // Application.ThreadException instead of ending the run, and the handler is
                // removed before the check.
                System.Threading.ThreadExceptionEventHandler handler = (s, e) => crash = e.Exception;
                Application.ThreadException += handler;
                // Deletes any earlier settings file first, so what the reopened form shows has to
                // come from this Close.
                File.Delete(Path.Combine(rig.dir, "C:\\dalvavik\\5802d_set.txt"));
                rig.form.Close();
                Application.ThreadException -= handler;
                Assert.Null(crash);
                // A brand-new Form1 replaces the closed one; radioButton7 is channel 2's 0~10V
                // button.
                rig.open_form();
                Assert.True(rig.get<RadioButton>("radioButton7").Checked);
                Assert.Equal("MPa", rig.text("work_unit1_txt_2"));
                Assert.Equal(rig.dir + "/link", rig.text("cm_serialport"));
                Assert.Equal("0A", rig.text("txt_slave"));
            }
        }

        [Fact]
        public void Connect_reads_the_device_and_disconnect_clears_it()
        {
            // Rig clicked connect at start, so these values were read from the script at address
            // 01 during connection.
            using (Rig rig = new Rig())
            {
                Assert.Equal("5802", rig.text("tb_product_type"));
                Assert.Equal("1", rig.text("txt_series"));
                Assert.Equal("100", rig.text("tb_firm_modelnumber"));
                Assert.Equal("9600", rig.text("com_baudrate_set"));
                Assert.Equal("8", rig.text("cm_databit_set"));
                Assert.Equal("NONE", rig.text("cm_p_set"));
                Assert.Equal("1", rig.text("cm_stopbit_set"));
                Assert.Equal("01", rig.text("tx_slave_set"));
                Assert.Equal("1", rig.text("passage_3_k"));
                Assert.Equal("0", rig.text("passage_3_b"));
                // 2048 is the fourth of the eight codes Rig hands to the script, shown raw in
                // channel 4's ADC box.
                Assert.Equal("2048", rig.text("passage_4_adc_txt"));

                // Emptying the series box first proves the read button refills it.
                rig.get<TextBox>("txt_series").Text = "";
                rig.click("read_ver_btn");
                Assert.Equal("1", rig.text("txt_series"));

                // A second click on the connect button disconnects, putting device fields back to
                // "..." and clearing k and b.
                rig.click("btn_con");
                Assert.Equal("...", rig.text("txt_series"));
                Assert.Equal("", rig.text("passage_3_k"));
            }
        }

        [Fact]
        public void Automatic_reading_shows_the_checked_range_and_pauses_off_its_tab()
        {
            using (Rig rig = new Rig())
            {
                // Channel 4's code 2048 on the default 0~5V range gives 2048 / 4095 × 5 ≈ 2.5006,
                // also shown as the current value.
                Assert.True(rig.wait(() => near(rig.text("passage_4_05_txt"), 2.5006)));
                Assert.True(near(rig.text("passage_4_4_txt"), 2.5006));
                Assert.Equal(1000, rig.get<Timer>("auto_read_analog").Interval);
                // radioButton16 picks channel 4's 0~20mA range: 2048 / 4095 × 20 ≈ 10.0024, and
                // the 0~5V box is emptied.
                rig.get<RadioButton>("radioButton16").Checked = true;
                Assert.True(rig.wait(() => near(rig.text("passage_4_3_txt"), 10.0024)));
                Assert.Equal("", rig.text("passage_4_05_txt"));

                // A line written to the script's standard input replaces all eight codes; 4095 on
                // channel 4 gives the full 20 mA.
                rig.device.StandardInput.WriteLine("0 0 0 4095 0 0 0 0");
                Assert.True(rig.wait(() => near(rig.text("passage_4_3_txt"), 20)));

                // Auto reading stops while another tab is selected and resumes when the analog tab
                // comes back.
                TabControl tabs = rig.get<TabControl>("tabControl1");
                tabs.SelectedTab = rig.get<TabPage>("Relay");
                Assert.False(rig.get<Timer>("auto_read_analog").Enabled);
                tabs.SelectedTab = rig.get<TabPage>("Analog_Qty_Collection");
                Assert.True(rig.get<Timer>("auto_read_analog").Enabled);

                // An interval of 0 must stop auto reading; the helper timer closes the topmost
                // form whenever it is modal, so a message box cannot block wait.
                rig.get<TextBox>("auto_read_proqty_txt").Text = "0";
                Timer closer = new Timer { Interval = 200, Enabled = true };
                closer.Tick += (s, e) => { Form box = Application.OpenForms[Application.OpenForms.Count - 1]; if (box.Modal) box.Close(); };
                Assert.True(rig.wait(() => !rig.get<Timer>("auto_read_analog").Enabled));
                closer.Dispose();
            }
        }

        [Fact]
        public void Saved_k_and_b_reach_the_device_and_read_back()
        {
            using (Rig rig = new Rig())
            {
                // Channel 2's code is 819, and 819 / 4095 × 5 = 1.0, so k = 2 and b = 0.5 give 2 ×
                // 1.0 + 0.5 = 2.5 in the 0~5V box.
                rig.get<TextBox>("passage_2_k").Text = "2";
                rig.get<TextBox>("passage_2_b").Text = "0.5";
                rig.click("save_passage_parm_btn");
                // One save sends k and b for all eight channels in channel order, the untouched
                // ones at their read values 1 and 0.
                Assert.True(rig.was_printed("k = 1 2 1 1 1 1 1 1"));
                Assert.True(rig.was_printed("b = 0 0.5 0 0 0 0 0 0"));
                Assert.True(rig.wait(() => near(rig.text("passage_2_05_txt"), 2.5)));

                // Emptying the boxes and reading again shows the values were kept by the device,
                // not merely left in the form.
                rig.get<TextBox>("passage_2_k").Text = "";
                rig.get<TextBox>("passage_2_b").Text = "";
                rig.click("btn_get_pr_k");
                Assert.Equal("2", rig.text("passage_2_k"));
                Assert.Equal("0.5", rig.text("passage_2_b"));
            }
        }

        [Fact]
        public void A_k_that_is_not_a_number_is_not_sent()
        {
            using (Rig rig = new Rig())
            {
                // A non-numeric k is refused with a status message, and the script prints nothing
                // within 500 ms.
                rig.get<TextBox>("passage_5_k").Text = "x";
                rig.click("save_passage_parm_btn");
                Assert.Equal("k、b必须是数字", rig.text("lb_status"));
                Assert.False(rig.wait(() => rig.printed.Count > 0, 500));
            }
        }

        [Fact]
        public void A_new_address_and_baud_rate_take_effect_at_restart()
        {
            using (Rig rig = new Rig())
            {
                // Writing only stores the new address and baud rate; the printed restart line
                // shows they are applied when the device resets.
                rig.get<TextBox>("tx_slave_set").Text = "02";
                rig.get<ComboBox>("com_baudrate_set").Text = "19200";
                rig.click("update_baudrate_btn");
                Assert.True(rig.was_printed("write 0010: 5 1 0 0"));
                rig.click("btn_reset");
                Assert.True(rig.was_printed("restart: address 02, line settings [5, 1, 0, 0]"));

                // After the reset the device no longer answers at 01; at 02 it does, and the read
                // replaces the deliberately wrong 1200 with the stored 19200.
                rig.click("read_ver_btn");
                Assert.Equal("设备无应答", rig.text("lb_status"));
                rig.get<TextBox>("txt_slave").Text = "02";
                rig.get<ComboBox>("com_baudrate_set").Text = "1200";
                rig.click("read_ver_btn");
                Assert.Equal("19200", rig.text("com_baudrate_set"));
                Assert.Equal("02", rig.text("tx_slave_set"));
            }
        }

        [Fact]
        public void Factory_settings_bring_back_k_b_and_the_address()
        {
            using (Rig rig = new Rig())
            {
                // Changes k1 and moves the device to address 07, then restores factory settings
                // through 07; reading k1 = 1 at 01 afterwards shows both k and the address went
                // back.
                rig.get<TextBox>("passage_1_k").Text = "3";
                rig.click("save_passage_parm_btn");
                rig.get<TextBox>("tx_slave_set").Text = "07";
                rig.click("update_baudrate_btn");
                rig.click("btn_reset");
                rig.get<TextBox>("txt_slave").Text = "07";
                rig.click("btn_factory");
                Assert.True(rig.was_printed("factory settings"));

                rig.get<TextBox>("txt_slave").Text = "01";
                rig.click("btn_get_pr_k");
                Assert.Equal("1", rig.text("passage_1_k"));
            }
        }

        [Fact]
        public void Relay_on_off_and_reversal_with_a_delay()
        {
            using (Rig rig = new Rig())
            {
                // Each relay button makes the script print one line, in click order.
                rig.get<TabControl>("tabControl1").SelectedTab = rig.get<TabPage>("Relay");
                rig.click("relay_on_btn");
                rig.click("relay_close_btn");
                Assert.True(rig.was_printed("relay off"));
                Assert.Equal(new[] { "relay on", "relay off" }, rig.printed);

                rig.printed.Clear();
                rig.get<TextBox>("relay_delayed_txt").Text = "500";
                // With a 500 ms delay, reversal prints on then off, and the click takes at least
                // that long because PerformClick runs the handler synchronously.
                DateTime start = DateTime.Now;
                rig.click("relay_reversal_btn");
                Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(500));
                Assert.True(rig.was_printed("relay off"));
                Assert.Equal(new[] { "relay on", "relay off" }, rig.printed);
            }
        }

        [Fact]
        public void Calibration_follows_the_raw_codes_and_gives_back_the_reading()
        {
            using (Rig rig = new Rig())
            {
                // While calibrating, the ADC boxes follow the raw codes (8 for channel 8) and auto
                // reading is off; stopping turns auto reading back on within 2 s and hides the
                // calibration status.
                rig.click("calibration_btn");
                rig.device.StandardInput.WriteLine("1 2 3 4 5 6 7 8");
                Assert.True(rig.wait(() => rig.text("passage_8_adc_txt") == "8"));
                Assert.False(rig.get<Timer>("auto_read_analog").Enabled);

                rig.click("stop_calibration_btn");
                Assert.True(rig.wait(() => rig.get<Timer>("auto_read_analog").Enabled, 2000));
                Assert.False(rig.get<Label>("calibration_status").Visible);
            }
        }

        [Fact]
        public void The_command_log_lists_the_frames_and_the_record_is_saved()
        {
            using (Rig rig = new Rig())
            {
                rig.click("btn_show_command_btn");
                // The TX frame asks address 01 with function 03 for 0x30 = 48 registers from
                // 0x0060, and the reply's byte count 0x60 = 96 is two bytes per register.
                Assert.True(rig.wait(() => rig.get<showDebug_form>("show_debug_form").get_record().Contains("-RX:01 03 60 ")));
                Assert.Contains("-TX:01 03 00 60 00 30 45 C0", rig.get<showDebug_form>("show_debug_form").get_record());

                // The default button fills in the record path, and saving writes the logged frames
                // to that file.
                rig.click("btn_setText_class");
                Assert.Equal("C:\\dalvavik\\5802d_record.txt", rig.text("save_url_txt"));
                rig.click("save_record_btn");
                Assert.Contains("-TX:01 03 00 60 00 30 45 C0", File.ReadAllText(Path.Combine(rig.dir, "C:\\dalvavik\\5802d_record.txt")));
                Assert.Equal("保存记录成功", rig.text("lb_status"));

                // An empty path makes saving fail with a status starting with 保存记录失败.
                rig.get<TextBox>("save_url_txt").Text = "";
                rig.click("save_record_btn");
                Assert.StartsWith("保存记录失败", rig.text("lb_status"));
            }
        }

        [Fact]
        public void Without_a_connection_or_an_answer_the_status_says_so()
        {
            // Nothing is connected, so relay and calibration only report 连接未打开.
            using (Rig rig = new Rig(false))
            {
                rig.get<TabControl>("tabControl1").SelectedTab = rig.get<TabPage>("Relay");
                rig.click("relay_reversal_btn");
                Assert.Equal("连接未打开", rig.text("lb_status"));
                rig.click("calibration_btn");
                Assert.Equal("连接未打开", rig.text("lb_status"));

                // At address 05 nothing answers: the status says 设备无应答, device fields stay at
                // "..." and the script prints nothing.
                rig.get<TextBox>("txt_slave").Text = "05";
                rig.click("btn_con");
                Assert.Equal("设备无应答", rig.text("lb_status"));
                Assert.Equal("...", rig.text("tb_product_type"));
                Assert.Empty(rig.printed);
            }
        }

        [Fact]
        public void Frames_carry_the_modbus_crc_low_byte_first()
        {
            // CRC-16/Modbus of 01 03 00 00 00 01 is 0x0A84, written low byte first as 84 0A.
            Assert.Equal("840A", CRC.ToModbusCRC16("010300000001"));
            // Each pair of hex digits becomes one byte, in order.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x60, 0xAB }, FormatConvert.StrToHexByte("01030060AB"));
        }
    }
}
