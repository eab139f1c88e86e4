/*
 * Test fixture that runs the real main window against a pair of linked pseudo-terminals made by
 * socat: the window's port opens one end and the fixture plays the monitor on the other. A 5 ms
 * WinForms timer answers each byte the program writes using Answer and records it in Requests. The
 * same timer closes any message box and fills in the save dialog, so modal dialogs do not block a
 * test. Tests click the window's buttons, then call RunUntil, which pumps messages until a
 * condition holds; Dispose tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OBD1Monitor.My;
using Xunit;

namespace OBD1Monitor.Tests
{
    // The main window as the program makes it, its SerialPort1 on one end of a pty pair,
    // and the test playing the monitor on the other end.
    internal sealed class MonitorOnPty : IDisposable
    {
        /// <summary>
        /// This is the default instance, so the window and Forms refer to the same object; because
        /// Dispose disposes it, the next fixture gets a new window.
        /// </summary>
        public readonly OBD1Monitor Window = MyProject.Forms.OBD1Monitor;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "obd1-" + Guid.NewGuid().ToString("N"));
        public readonly List<byte> Requests = new List<byte>();
        public readonly List<string> Messages = new List<string>();
        public Func<byte, byte[]> Answer = request => new byte[0];
        public string SaveAs;
        private readonly Process socat;
        private readonly SerialPort monitor;
        private readonly System.Windows.Forms.Timer device = new System.Windows.Forms.Timer { Interval = 5 };

        public MonitorOnPty()
        {
            Directory.CreateDirectory(Folder);
            string programEnd = Path.Combine(Folder, "program"), monitorEnd = Path.Combine(Folder, "monitor");
            // Raw mode with echo off, so bytes pass through unchanged and no request is echoed
            // back to the program.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + programEnd + " pty,raw,echo=0,link=" + monitorEnd) { UseShellExecute = false });
            // socat creates the links asynchronously; this waits for both of them with no time
            // limit.
            while (!File.Exists(programEnd) || !File.Exists(monitorEnd))
            {
                Thread.Sleep(10);
            }
            monitor = new SerialPort(monitorEnd) { Encoding = Encoding.GetEncoding(28591) };
            monitor.Open();
            device.Tick += PlayMonitor;
            device.Start();
            Window.Show();
            Window.ComboBox1.Text = programEnd;
        }

        // Answers each request, notes and closes each message box, and saves as SaveAs from the file dialog.
        private void PlayMonitor(object sender, EventArgs e)
        {
            // Requests are answered one byte at a time, so a multi-byte command gets one answer
            // for each byte.
            while (monitor.BytesToRead > 0)
            {
                byte request = (byte)monitor.ReadByte();
                Requests.Add(request);
                byte[] answer = Answer(request);
                monitor.Write(answer, 0, answer.Length);
            }
            // Copied to a list because closing a form changes OpenForms while the loop is running.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.GetType().Name == "MessageBoxForm" && form.Visible)
                {
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    // Setting DialogResult closes the modal box, and the click that opened it then
                    // returns.
                    form.DialogResult = DialogResult.OK;
                }
                else if (form.GetType().Name == "DialogForm" && form.Visible && SaveAs != null)
                {
                    Field<ComboBox>("fileNameComboBox").Text = SaveAs;
                    SaveAs = null;
                    // Clicked through BeginInvoke so the save happens after this tick returns;
                    // SaveAs is cleared first so the dialog is filled only once.
                    form.BeginInvoke(new Action(Field<Button>("openSaveButton").PerformClick));
                }
            }
        }

        private T Field<T>(string name)
        {
            return (T)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window.SaveFileDialog1);
        }

        // Lets the program run, the monitor answering, until done.
        public void RunUntil(Func<bool> done, double seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // Fails the test instead of hanging once the limit, 20 seconds by default, has
                // passed.
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "Timed out");
                Application.DoEvents();
                Thread.Sleep(1);
            }
        }

        public void Dispose()
        {
            // The device timer is disposed first so that no tick reads the monitor end after it
            // has been closed.
            device.Dispose();
            Window.Dispose();
            monitor.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
