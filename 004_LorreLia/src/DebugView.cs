/*
 * A tool window that shows a running text log. Debug appends each message under a separator line
 * stamped with the current time, then scrolls to the end. The toolbar buttons save the log lines
 * to a file picked in a save dialog, copy all text to the clipboard, clear the log, or hide the
 * window.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace LorreLia
{
    public partial class DebugView : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the whole log; saving, copying and clearing all act on its content.
        /// </summary>
        private System.Windows.Forms.RichTextBox rtbDebug;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton neuToolStripButton;
        private System.Windows.Forms.ToolStripButton speichernToolStripButton;
        private System.Windows.Forms.ToolStripButton kopierenToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton hilfeToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private SaveFileDialog saveFileDialog1;

        public DebugView()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        /// <summary>
        /// Moving the selection to the end of the text before ScrollToCaret keeps the newest entry
        /// in view.
        /// </summary>
        public void Debug(string Message)
        {
            rtbDebug.AppendText("\n------------------  " + DateTime.Now.ToLongTimeString() + "  ------------------");
            rtbDebug.AppendText("\n" + Message);
            rtbDebug.SelectionStart = rtbDebug.Text.Length;
            rtbDebug.ScrollToCaret();
        }

        public void ClearDebug()
        {
            rtbDebug.Clear();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void speichernToolStripButton_Click(object sender, System.EventArgs e)
        {
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Each line of the box is written as one text line, and File.WriteAllLines
                // overwrites an existing file of that name.
                System.IO.File.WriteAllLines(saveFileDialog1.FileName, rtbDebug.Lines);
            }
        }

        private void kopierenToolStripButton_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Clipboard.SetText(rtbDebug.Text);
        }

        private void neuToolStripButton_Click(object sender, System.EventArgs e)
        {
            rtbDebug.Clear();
        }

        private void hilfeToolStripButton_Click(object sender, System.EventArgs e)
        {
            // Hide keeps the form and its log text, so a later Show displays the earlier entries
            // again. The designer turns the control box off, so this button is how the window is
            // closed.
            Hide();
        }
    }
}
