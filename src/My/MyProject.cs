/*
 * Starts the program and keeps one shared default instance of each form. Main enables visual
 * styles and runs the message loop on the main window taken from Forms, and any other code that
 * needs a form, such as the main window's help button, reaches it through the same Forms object.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Windows.Forms;

namespace OBD1Monitor.My
{
    [StandardModule]
    internal sealed class MyProject
    {
        private static readonly MyForms m_MyForms = new MyForms();

        internal static MyForms Forms
        {
            get
            {
                return m_MyForms;
            }
        }

        [STAThread]
        internal static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(Forms.OBD1Monitor);
        }

        // The default instance of each form: made on first use, and made again once disposed.
        internal sealed class MyForms
        {
            private OBD1Monitor m_OBD1Monitor;
            private UsingMonitor m_UsingMonitor;

            public OBD1Monitor OBD1Monitor
            {
                get
                {
                    return Create__Instance__(ref m_OBD1Monitor);
                }
            }

            public UsingMonitor UsingMonitor
            {
                get
                {
                    return Create__Instance__(ref m_UsingMonitor);
                }
            }

            private static T Create__Instance__<T>(ref T Instance) where T : Form, new()
            {
                // A form that was shown and then closed is disposed, so the next read builds a
                // fresh form instead of returning a dead window.
                if (Instance == null || Instance.IsDisposed)
                {
                    Instance = new T();
                }
                return Instance;
            }
        }
    }
}
