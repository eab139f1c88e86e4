/*
 * Main window of a serial monitor. The user picks a port and connects, and a 50 ms timer then
 * drives all the traffic: each tick first shows whatever bytes arrived in answer to the previous
 * request, then calls Communications.CommTick to send the next one. SerialIndex names the place
 * being polled. Together with multiple_bytes, RecordAsked and VersionChecked, it decides where
 * ShowAnswer puts an answer: the 37-line value list, the emissions record list, the version in the
 * title, or file number 2 for a config save. The buttons only set this shared state and leave the
 * sending to the following ticks.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using OBD1Monitor.My;

namespace OBD1Monitor
{
    [DesignerGenerated()]
    public class OBD1Monitor : Form
    {
        /// <summary>
        /// Reset to 0 on connect and whenever any byte arrives; the tests read it as the number of
        /// ticks since the last answer.
        /// </summary>
        public long CommCount;
        /// <summary>
        /// The place being polled. Places 1 to 37 fill the lines of ListBox1, and 0 follows place
        /// 37. Place 37 with multiple_bytes at 1 means emissions records, and 40 and 41 mean config
        /// bytes for the save file.
        /// </summary>
        public long SerialIndex;
        /// <summary>
        /// When true, the next tick stops the timer, closes the port and puts the "stopped
        /// answering" text in the title.
        /// </summary>
        public bool ClosePort;
        /// <summary>
        /// Set to 1 by Button5_Click once a command has been parsed into outgoing_command_type,
        /// outgoing_command_bytes and outgoing_command_num_bytes.
        /// </summary>
        public int outgoing_command_waiting;
        public int multiple_bytes;
        public int outgoing_command_num_bytes;
        public byte outgoing_command_type;
        /// <summary>
        /// Button5_Click never writes slot 0; the command's bytes after its type go in slots 1 to
        /// 10, which is why a command is limited to 11 words.
        /// </summary>
        public byte[] outgoing_command_bytes = new byte[11];
        /// <summary>
        /// Stays 0 until an answer of at least 4 bytes at place 1 has been read as the version, and
        /// is set back to 0 on each connect.
        /// </summary>
        public int VersionChecked;
        /// <summary>
        /// This field, EmissionsRecordsCount and NumberConfigParameters come from bytes 1, 2 and 3
        /// of the version answer, so each is 0 to 255 and stays 0 until the version has been read.
        /// </summary>
        public int Lambda_3_decimal_places;
        public int EmissionsRecordsCount;
        /// <summary>
        /// Set to EmissionsRecordsCount when records are asked for; RecordAsked is worked out as
        /// EmissionsRecordsCount minus this counter.
        /// </summary>
        public int recordCntr;
        public int NumberConfigParameters;

        // The emissions record asked for at the last tick, or -1.
        private int RecordAsked = -1;

        public OBD1Monitor()
        {
            InitializeComponent();
            // Set here because InitializeComponent is what creates SerialPort1.
            SerialPort1.Encoding = Encoding.GetEncoding(28591);
            // Port names are read only once, at construction; a port that appears later is not
            // listed but can still be typed into the box.
            ComboBox1.Items.AddRange(SerialPort.GetPortNames());
        }

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                // Placed in finally so the form's own resources are released even if disposing the
                // components throws.
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComboBox1 = new ComboBox();
            Button1 = new Button();
            Button2 = new Button();
            ListBox1 = new ListBox();
            Button3 = new Button();
            ListBox2 = new ListBox();
            Button4 = new Button();
            TextBox1 = new TextBox();
            Button5 = new Button();
            SerialPort1 = new SerialPort(components);
            Timer1 = new Timer(components);
            SaveFileDialog1 = new SaveFileDialog();
            SuspendLayout();
            // 
            // ComboBox1
            // 
            ComboBox1.Location = new Point(12, 12);
            ComboBox1.Name = "ComboBox1";
            ComboBox1.Size = new Size(200, 24);
            ComboBox1.TabIndex = 0;
            // 
            // Button1
            // 
            Button1.Location = new Point(220, 10);
            Button1.Name = "Button1";
            Button1.Size = new Size(100, 28);
            Button1.TabIndex = 1;
            Button1.Text = "Connect";
            // 
            // Button2
            // 
            Button2.Location = new Point(560, 10);
            Button2.Name = "Button2";
            Button2.Size = new Size(200, 28);
            Button2.TabIndex = 2;
            Button2.Text = "Using the OBD1 Monitor";
            // 
            // ListBox1
            // 
            ListBox1.Location = new Point(12, 48);
            ListBox1.Name = "ListBox1";
            ListBox1.Size = new Size(360, 600);
            ListBox1.TabIndex = 3;
            // 
            // Button3
            // 
            Button3.Location = new Point(390, 48);
            Button3.Name = "Button3";
            Button3.Size = new Size(200, 28);
            Button3.TabIndex = 4;
            Button3.Text = "Read Emissions Records";
            // 
            // ListBox2
            // 
            ListBox2.Location = new Point(390, 84);
            ListBox2.Name = "ListBox2";
            ListBox2.Size = new Size(370, 340);
            ListBox2.TabIndex = 5;
            // 
            // Button4
            // 
            Button4.Location = new Point(390, 436);
            Button4.Name = "Button4";
            Button4.Size = new Size(200, 28);
            Button4.TabIndex = 6;
            Button4.Text = "Save Config";
            // 
            // TextBox1
            // 
            TextBox1.Location = new Point(390, 480);
            TextBox1.Name = "TextBox1";
            TextBox1.Size = new Size(260, 24);
            TextBox1.TabIndex = 7;
            // 
            // Button5
            // 
            Button5.Location = new Point(660, 478);
            Button5.Name = "Button5";
            Button5.Size = new Size(100, 28);
            Button5.TabIndex = 8;
            Button5.Text = "Send";
            // 
            // Timer1
            // 
            Timer1.Interval = 50;
            // 
            // OBD1Monitor
            // 
            AutoScaleDimensions = new SizeF(8.0f, 16.0f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(780, 660);
            Controls.Add(ComboBox1);
            Controls.Add(Button1);
            Controls.Add(Button2);
            Controls.Add(ListBox1);
            Controls.Add(Button3);
            Controls.Add(ListBox2);
            Controls.Add(Button4);
            Controls.Add(TextBox1);
            Controls.Add(Button5);
            Name = "OBD1Monitor";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "OBD1 Monitor";
            ResumeLayout(false);
            PerformLayout();
        }

        private ComboBox _ComboBox1;

        internal virtual ComboBox ComboBox1
        {
            get
            {
                return _ComboBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ComboBox1 = value;
            }
        }

        private Button _Button1;

        internal virtual Button Button1
        {
            get
            {
                return _Button1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Detaches the click handler from the old button and attaches it to the new one,
                // so the assignment in InitializeComponent is what wires Button1_Click; Button2 to
                // Button5 and Timer1 follow the same pattern.
                EventHandler handler = Button1_Click;
                if (_Button1 != null)
                {
                    _Button1.Click -= handler;
                }
                _Button1 = value;
                if (_Button1 != null)
                {
                    _Button1.Click += handler;
                }
            }
        }

        private Button _Button2;

        internal virtual Button Button2
        {
            get
            {
                return _Button2;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = Button2_Click;
                if (_Button2 != null)
                {
                    _Button2.Click -= handler;
                }
                _Button2 = value;
                if (_Button2 != null)
                {
                    _Button2.Click += handler;
                }
            }
        }

        private ListBox _ListBox1;

        internal virtual ListBox ListBox1
        {
            get
            {
                return _ListBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ListBox1 = value;
            }
        }

        private Button _Button3;

        internal virtual Button Button3
        {
            get
            {
                return _Button3;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = Button3_Click;
                if (_Button3 != null)
                {
                    _Button3.Click -= handler;
                }
                _Button3 = value;
                if (_Button3 != null)
                {
                    _Button3.Click += handler;
                }
            }
        }

        private ListBox _ListBox2;

        internal virtual ListBox ListBox2
        {
            get
            {
                return _ListBox2;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ListBox2 = value;
            }
        }

        private Button _Button4;

        internal virtual Button Button4
        {
            get
            {
                return _Button4;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = Button4_Click;
                if (_Button4 != null)
                {
                    _Button4.Click -= handler;
                }
                _Button4 = value;
                if (_Button4 != null)
                {
                    _Button4.Click += handler;
                }
            }
        }

        private TextBox _TextBox1;

        internal virtual TextBox TextBox1
        {
            get
            {
                return _TextBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TextBox1 = value;
            }
        }

        private Button _Button5;

        internal virtual Button Button5
        {
            get
            {
                return _Button5;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = Button5_Click;
                if (_Button5 != null)
                {
                    _Button5.Click -= handler;
                }
                _Button5 = value;
                if (_Button5 != null)
                {
                    _Button5.Click += handler;
                }
            }
        }

        private SerialPort _SerialPort1;

        internal virtual SerialPort SerialPort1
        {
            get
            {
                return _SerialPort1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _SerialPort1 = value;
            }
        }

        private Timer _Timer1;

        internal virtual Timer Timer1
        {
            get
            {
                return _Timer1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = Timer1_Tick;
                if (_Timer1 != null)
                {
                    _Timer1.Tick -= handler;
                }
                _Timer1 = value;
                if (_Timer1 != null)
                {
                    _Timer1.Tick += handler;
                }
            }
        }

        private SaveFileDialog _SaveFileDialog1;

        internal virtual SaveFileDialog SaveFileDialog1
        {
            get
            {
                return _SaveFileDialog1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _SaveFileDialog1 = value;
            }
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // The port is closed before PortName changes, because SerialPort refuses a new
                // name while it is open; the timer stops first so that no tick uses the port in
                // between.
                if (SerialPort1.IsOpen)
                {
                    Timer1.Stop();
                    SerialPort1.Close();
                }
                SerialPort1.PortName = ComboBox1.Text;
                SerialPort1.Open();
            }
            catch (Exception ex)
            {
                // An empty box or a port that fails to open ends here, before any state is reset
                // or the timer is started.
                Interaction.MsgBox(ex.Message, MsgBoxStyle.Critical, null);
                return;
            }
            // Every connect starts from a clean state, so the version is read again and the value
            // list shows 37 empty lines, "1:" to "37:".
            CommCount = 0L;
            ClosePort = false;
            SerialIndex = 0L;
            multiple_bytes = 0;
            VersionChecked = 0;
            Text = "OBD1 Monitor";
            ListBox1.Items.Clear();
            for (int place = 1; place <= 37; place++)
            {
                ListBox1.Items.Add(place + ":");
            }
            Timer1.Start();
        }

        private void Button2_Click(object sender, EventArgs e)
        {
            // Goes through Forms so that a help window closed earlier is rebuilt; Show is not
            // modal, so the main window keeps polling.
            MyProject.Forms.UsingMonitor.Show();
        }

        private void Button3_Click(object sender, EventArgs e)
        {
            ListBox2.Items.Clear();
            // Before any version has been read this count is 0. With 3 records, for example, the
            // first record asked for is numbered 3 - 3 = 0.
            recordCntr = EmissionsRecordsCount;
            multiple_bytes = 0;
            // Clearing multiple_bytes keeps RecordAsked at -1 until multiple_bytes becomes 1 again
            // at place 37.
            SerialIndex = 37L;
        }

        private void Button4_Click(object sender, EventArgs e)
        {
            if (SaveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // The file is deleted first because a binary open keeps the existing bytes; the tests
            // expect a 40-byte file to end up holding only the 15 saved bytes.
            File.Delete(SaveFileDialog1.FileName);
            // File number 2 stays open after this method returns; ShowAnswer appends answers to it
            // while SerialIndex is 40 or 41.
            FileSystem.FileOpen(2, SaveFileDialog1.FileName, OpenMode.Binary);
            SerialIndex = 39L;
        }

        private void Button5_Click(object sender, EventArgs e)
        {
            // Words are hex bytes separated by spaces, such as "57 01 02"; runs of spaces produce
            // no empty words.
            string[] words = TextBox1.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            var command = new byte[words.Length];
            try
            {
                // The length check sits inside the try so that a command that is too long is
                // reported in the same message box as a bad word.
                if (words.Length > 11)
                {
                    throw new ArgumentException("A command is its type and up to 10 bytes.");
                }
                for (int i = 0; i < words.Length; i++)
                {
                    // A word that is not hex, such as "0G", or that is above FF, such as "100",
                    // throws and is reported, and then nothing is queued.
                    command[i] = Convert.ToByte(words[i], 16);
                }
            }
            catch (Exception ex)
            {
                Interaction.MsgBox(ex.Message, MsgBoxStyle.Exclamation, null);
                return;
            }
            // For "57 01 02" this gives type 0x57, outgoing_command_bytes[1] = 0x01, [2] = 0x02
            // and outgoing_command_num_bytes 2. The waiting flag is set last, so the command is
            // queued only once all of it is in place.
            outgoing_command_type = command[0];
            Array.Copy(command, 1, outgoing_command_bytes, 1, command.Length - 1);
            outgoing_command_num_bytes = command.Length - 1;
            outgoing_command_waiting = 1;
        }

        // One tick: take the monitor's answer to the last request, then send the next one.
        private void Timer1_Tick(object sender, EventArgs e)
        {
            // Checked before any reading, so a port flagged for closing is not read again.
            if (ClosePort)
            {
                Timer1.Stop();
                SerialPort1.Close();
                Text = "OBD1 Monitor - the monitor stopped answering";
                return;
            }
            // All the bytes that arrived since the last tick are taken as one answer; when nothing
            // is waiting, no answer is shown and CommCount is not reset.
            int count = SerialPort1.BytesToRead;
            if (count > 0)
            {
                var answer = new byte[count];
                SerialPort1.Read(answer, 0, count);
                CommCount = 0L;
                ShowAnswer(answer);
            }
            // Worked out after the answer is shown and before CommTick runs, so the next tick's
            // ShowAnswer labels its answer with this tick's record number. With
            // EmissionsRecordsCount 3, recordCntr 3 gives label 0 and recordCntr 1 gives label 2.
            RecordAsked = SerialIndex == 37L && multiple_bytes == 1 ? EmissionsRecordsCount - recordCntr : -1;
            Communications.CommTick();
        }

        // The answer is to the request of place SerialIndex (0 after place 37).
        private void ShowAnswer(byte[] answer)
        {
            string hex = BitConverter.ToString(answer).Replace("-", " ");
            long place = SerialIndex == 0L ? 37L : SerialIndex;
            // The branches are tried in this order, so an answer that comes while records are
            // being asked for never reaches the value list or the file.
            if (RecordAsked >= 0)
            {
                ListBox2.Items.Add("Record " + RecordAsked + ": " + hex);
            }
            else if (SerialIndex == 40L || SerialIndex == 41L)
            {
                FileSystem.FilePut(2, answer);
            }
            else if (SerialIndex == 1L && VersionChecked == 0 && answer.Length >= 4)
            {
                Lambda_3_decimal_places = answer[1];
                EmissionsRecordsCount = answer[2];
                NumberConfigParameters = answer[3];
                VersionChecked = 1;
                Text = "OBD1 Monitor - Firmware Version " + answer[0];
            }
            else if (place >= 1L && place <= 37L)
            {
                // Places outside 1 to 37, such as 39, show nothing.
                ListBox1.Items[(int)place - 1] = place + ": " + hex;
            }
        }
    }
}
