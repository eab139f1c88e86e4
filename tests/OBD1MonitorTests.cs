/*
 * End-to-end tests of the main window through MonitorOnPty. PlayDevice plays the monitor: it
 * answers the version, record and config requests with fixed data and any other byte with its
 * complement, so each expected line can be worked out from the request byte. Each test builds a
 * fresh fixture in its constructor and disposes it afterwards, so windows, ports and temporary
 * files do not carry over between tests.
 */
using System;
using System.IO;
using System.Linq;
using OBD1Monitor.My;
using Xunit;

namespace OBD1Monitor.Tests
{
    public class OBD1MonitorTests : IDisposable
    {
        // The requests of places 2 to 37 when lambda comes with 3 decimal places: no '!' (0x21).
        private static readonly byte[] Cycle =
        {
            0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x14, 0x15, 0x16, 0x17, 0x1B, 0x25, 0x26, 0x27, 0x28, 0x2A, 0x2B, 0x2F,
            0x30, 0x31, 0x32, 0x33, 0x39, 0xA5, 0xA9, 0xAC, 0xB6, 0xB7, 0xBB, 0xBC, 0xBD, 0xBE, 0xBF, 0xE0, 0xE1
        };
        /// <summary>
        /// Bytes 1 to 15, sent as the whole answer to the byte that follows an 'M'; the save test
        /// expects the file to hold exactly these bytes.
        /// </summary>
        private static readonly byte[] Config = Enumerable.Range(1, 15).Select(i => (byte)i).ToArray();

        private readonly MonitorOnPty m = new MonitorOnPty();
        /// <summary>
        /// Set to 'N', 'M' or 0xB4 when one of those bytes arrives; the next request is then
        /// answered according to it, and the mark is cleared.
        /// </summary>
        private byte pending;

        public OBD1MonitorTests()
        {
            m.Answer = PlayDevice;
        }

        public void Dispose()
        {
            m.Dispose();
        }

        // Version 7, lambda with 3 decimal places, 3 emissions records, 5 config parameters (Config);
        // record n is 10 20 n; a poll request is answered with its complement.
        private byte[] PlayDevice(byte request)
        {
            byte asked = pending;
            pending = 0;
            // For example, 'N' followed by 0x02 gives 10 20 02, which ShowAnswer lists as a record
            // line; after 0xB4 the next byte falls through to the normal answers.
            if (asked == 'N')
            {
                return new byte[] { 0x10, 0x20, request };
            }
            if (asked == 'M')
            {
                return Config;
            }
            if (request == 'N' || request == 'M' || request == 0xB4)
            {
                pending = request;
                return new byte[0];
            }
            // 0xAF is answered with 07 01 03 05, and any other byte with its complement: 0x01
            // gives 0xFE, and 0xE1 gives 0x1E.
            return request == 0xAF ? new byte[] { 7, 1, 3, 5 } : new[] { (byte)~request };
        }

        private void ConnectAndReadVersion()
        {
            m.Window.Button1.PerformClick();
            m.RunUntil(() => m.Window.VersionChecked == 1);
        }

        [Fact]
        public void Connect_AsksForTheVersionFirst_ThenPollsTheCycle_AndListsEachAnswer()
        {
            m.Window.Button1.PerformClick();
            // 72 requests are checked: 0xAF, the 35 cycle bytes, 0x01, then the 35 cycle bytes
            // again. Waiting for 2 more requests lets the answers to those 72 arrive.
            m.RunUntil(() => m.Requests.Count >= 2 * 36 + 2);

            var expected = new byte[] { 0xAF }.Concat(Cycle).Concat(new byte[] { 0x01 }).Concat(Cycle);
            Assert.Equal(expected, m.Requests.Take(2 * 36));
            Assert.Equal("OBD1 Monitor - Firmware Version 7", m.Window.Text);
            Assert.Equal("1: FE", m.Window.ListBox1.Items[0]);
            Assert.Equal("2: FD", m.Window.ListBox1.Items[1]);
            // No request fills place 13, so its line stays as the connect left it.
            Assert.Equal("13:", m.Window.ListBox1.Items[12]);
            Assert.Equal("37: 1E", m.Window.ListBox1.Items[36]);
        }

        [Fact]
        public void Watchdog_ClosesThePortAfter200TicksWithNoAnswer_AndAnAnswerResetsIt()
        {
            bool answered = false;
            m.Answer = request => new byte[0];
            m.Window.Button1.PerformClick();
            // Waits until the program has gone 50 ticks without an answer, then lets a single byte
            // through to show that the count is reset.
            m.RunUntil(() => m.Window.CommCount >= 50);
            m.Answer = request =>
            {
                bool first = !answered;
                answered = true;
                return first ? new byte[] { 1 } : new byte[0];
            };
            m.RunUntil(() => answered && m.Window.CommCount <= 2);
            Assert.True(m.Window.SerialPort1.IsOpen);

            int sent = m.Requests.Count;
            m.RunUntil(() => !m.Window.SerialPort1.IsOpen);
            // At least 199 more requests went out unanswered before the port closed.
            Assert.True(m.Requests.Count - sent >= 199);
            Assert.False(m.Window.Timer1.Enabled);
            Assert.Equal("OBD1 Monitor - the monitor stopped answering", m.Window.Text);
        }

        [Fact]
        public void Connect_ReportsAnEmptyBoxOrAPortThatCannotOpen_AndDoesNotPoll()
        {
            m.Window.ComboBox1.Text = "";
            // Each click blocks in its modal message box until the fixture's timer notes the text
            // and closes the box.
            m.Window.Button1.PerformClick();
            m.Window.ComboBox1.Text = Path.Combine(m.Folder, "none");
            m.Window.Button1.PerformClick();

            Assert.Equal(2, m.Messages.Count);
            Assert.False(m.Window.Timer1.Enabled);
        }

        [Fact]
        public void UsingButton_OpensTheHelpWindow_AgainOnceItIsClosed()
        {
            m.Window.Button2.PerformClick();
            UsingMonitor help = MyProject.Forms.UsingMonitor;
            Assert.True(help.Visible);
            Assert.Contains("Read Emissions Records", help.RichTextBox1.Text);
            Assert.NotNull(help.PictureBox1.Image);
            help.Close();

            m.Window.Button2.PerformClick();
            // Closing disposed the first help window, so Forms builds a new one.
            Assert.NotSame(help, MyProject.Forms.UsingMonitor);
            Assert.True(MyProject.Forms.UsingMonitor.Visible);
            MyProject.Forms.UsingMonitor.Close();
        }

        [Fact]
        public void ReadEmissionsRecords_ListsEveryRecord_TheLastOneIncluded()
        {
            ConnectAndReadVersion();
            m.Window.Button3.PerformClick();
            m.RunUntil(() => m.Window.ListBox2.Items.Count == 3);

            // Record numbers come from RecordAsked and run from 0 to one less than the 3 records
            // given in the version answer.
            Assert.Equal(new[] { "Record 0: 10 20 00", "Record 1: 10 20 01", "Record 2: 10 20 02" }, m.Window.ListBox2.Items.Cast<string>());
        }

        [Fact]
        public void SaveConfig_ReplacesTheFileWithTheParameters_AndSaysSaveComplete()
        {
            string file = Path.Combine(m.Folder, "config.bin");
            // The file starts with 40 bytes, more than Config holds, so any leftover tail would
            // show up in the comparison.
            File.WriteAllBytes(file, new byte[40]);
            ConnectAndReadVersion();
            m.SaveAs = file;
            m.Window.Button4.PerformClick();
            m.RunUntil(() => m.Messages.Contains("Save Complete"));

            Assert.Equal(Config, File.ReadAllBytes(file));
        }

        [Fact]
        public void Send_SendsTheCommandOneByteATick_ThenPollingGoesOn()
        {
            ConnectAndReadVersion();
            int start = m.Requests.Count;
            m.Window.TextBox1.Text = "57 01 02";
            m.Window.Button5.PerformClick();
            m.RunUntil(() => m.Requests.Count >= start + 8);

            // The command bytes are sent back to back, and polling then resumes with a cycle byte
            // or the place-1 byte.
            int at = m.Requests.IndexOf(0x57, start);
            Assert.Equal(new byte[] { 0x57, 0x01, 0x02 }, m.Requests.Skip(at).Take(3));
            Assert.Contains(m.Requests[at + 3], Cycle.Concat(new byte[] { 0x01 }));
        }

        [Fact]
        public void Send_RefusesAWordThatIsNotAHexByte_AndSendsNothingForAnEmptyBox()
        {
            m.Window.TextBox1.Text = "57 0G";
            m.Window.Button5.PerformClick();
            m.Window.TextBox1.Text = " ";
            m.Window.Button5.PerformClick();

            // Only the bad hex word gives a message; the blank box returns silently, and neither
            // click queues a command.
            Assert.Single(m.Messages);
            Assert.Equal(0, m.Window.outgoing_command_waiting);
        }
    }
}
