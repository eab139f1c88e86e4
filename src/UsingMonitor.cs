/*
 * Shows a help window: a centered form with a picture at the top and a rich text box below it,
 * whose image, text and icon are loaded from the form's embedded resources. The constructor builds
 * the controls through InitializeComponent, and Dispose releases the component container before
 * the base form.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using System.Drawing;

namespace OBD1Monitor
{
    [DesignerGenerated()]
    public class UsingMonitor : Form
    {
        public UsingMonitor()
        {
            // Until this runs, PictureBox1 and RichTextBox1 are null.
            InitializeComponent();
        }

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Managed components are released only on an explicit Dispose, not during
                // finalization.
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                // Sits in finally so the base form is disposed even if releasing the components
                // throws.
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(UsingMonitor));
            PictureBox1 = new PictureBox();
            RichTextBox1 = new RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(PictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // PictureBox1
            // 
            PictureBox1.Image = (Image)resources.GetObject("PictureBox1.Image");
            PictureBox1.Location = new Point(436, 18);
            PictureBox1.Margin = new Padding(4);
            PictureBox1.Name = "PictureBox1";
            PictureBox1.Padding = new Padding(7, 6, 7, 6);
            PictureBox1.Size = new Size(254, 58);
            PictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            PictureBox1.TabIndex = 0;
            PictureBox1.TabStop = false;
            // 
            // RichTextBox1
            // 
            RichTextBox1.Location = new Point(33, 106);
            RichTextBox1.Name = "RichTextBox1";
            RichTextBox1.Size = new Size(1051, 618);
            RichTextBox1.TabIndex = 1;
            RichTextBox1.Text = resources.GetString("RichTextBox1.Text");
            // 
            // UsingMonitor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8.0f, 16.0f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new Size(1126, 768);
            Controls.Add(RichTextBox1);
            Controls.Add(PictureBox1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4);
            Name = "UsingMonitor";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Using the OBD1 Monitor";
            ((System.ComponentModel.ISupportInitialize)(PictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private PictureBox _PictureBox1;

        internal virtual PictureBox PictureBox1
        {
            get
            {
                return _PictureBox1;
            }

            // Synchronized makes the setter lock on this form instance while it assigns the
            // control.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _PictureBox1 = value;
            }
        }

        private RichTextBox _RichTextBox1;

        internal virtual RichTextBox RichTextBox1
        {
            get
            {
                return _RichTextBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _RichTextBox1 = value;
            }
        }
    }
}
