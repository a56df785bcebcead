/*
 * Gives each test a new temporary working directory, a running Python script reached through dir +
 * "/link", and an open Form1 set to that port and address. Tests reach the form's private fields
 * by name through reflection, click buttons and pump messages with wait, while the script's output
 * lines are gathered in printed. Dispose closes the form and kills the script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace JalsaTo.Tests
{
    // 一个测试：新的工作目录、设备替身 stubs/dam5802d.py 和打开的 Form1
    public class Rig : IDisposable
    {
        /// <summary>
        /// A new GUID per Rig keeps each test's directory separate; the constructor also makes it
        /// the process's current directory.
        /// </summary>
        public String dir = Path.Combine(Path.GetTempPath(), "dam5802d_" + Guid.NewGuid().ToString("N"));
        public Process device;
        public List<String> printed = new List<String>();
        public Form1 form;

        public Rig(bool connect = true, String slave = "01")
        {
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            String root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until a parent holds stubs/dam5802d.py.
            while (!File.Exists(Path.Combine(root, "stubs", "dam5802d.py")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // -u keeps Python's output unbuffered so each line arrives at once; the script gets
            // the link path and eight starting codes, one per channel.
            ProcessStartInfo info = new ProcessStartInfo("python3", "-u \"" + Path.Combine(root, "stubs", "dam5802d.py") + "\" \"" + dir
                + "/link\" 0 819 1638 2048 2457 3276 4095 100") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            device = Process.Start(info);
            // Output events arrive on another thread, hence the lock around printed; a null Data
            // marks the end of the stream.
            device.OutputDataReceived += (s, e) => { lock (printed) { if (e.Data != null) printed.Add(e.Data); } };
            device.BeginOutputReadLine();
            // The first printed line signals the script is ready; it is then cleared so tests see
            // only lines caused by their own actions.
            Assert(wait(() => printed.Count > 0), "stand-in did not start");
            printed.Clear();
            open_form();
            get<ComboBox>("cm_serialport").Text = dir + "/link";
            get<TextBox>("txt_slave").Text = slave;
            if (connect)
            {
                click("btn_con");
            }
        }

        public void open_form()
        {
            form = new Form1();
            form.Show();
        }

        public T get<T>(String name)
        {
            // A misspelt name makes GetField return null, so GetValue throws
            // NullReferenceException.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public String text(String name)
        {
            return get<Control>(name).Text;
        }

        public void click(String name)
        {
            get<Button>(name).PerformClick();
        }

        // 处理窗口消息，直到条件成立或超时
        public bool wait(Func<bool> condition, int ms = 3000)
        {
            // Default 3 s; DoEvents lets timers and queued BeginInvoke calls run between checks,
            // and false means the time ran out.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public bool was_printed(String line)
        {
            return wait(() => { lock (printed) { return printed.Contains(line); } });
        }

        static void Assert(bool ok, String message)
        {
            if (!ok)
            {
                throw new Exception(message);
            }
        }

        public void Dispose()
        {
            form.Close();
            device.Kill();
        }
    }
}
