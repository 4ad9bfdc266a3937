/*
 * Windows Forms window that logs debug messages into a rich text box filling the form, each
 * stamped with local time and the newest on top.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MES.InterfaceOpen
{
    public class frmDebugInfo : Form
    {
        private RichTextBox txtMsg;
        private IContainer components = null;

        public frmDebugInfo()
        {
            InitializeComponent();            
        }

        private void frmDebugInfo_Load(object sender, EventArgs e)
        {
           
        }
        
        public void ShowToBox(string msg)
        {
            string str = this.txtMsg.Text;

            string separator = " | ";
            string dateStr = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            string tmp = dateStr + separator + msg +"\r\n";
           
            // Prepending rewrites the whole text on every call, so "b" logged after "a" reads
            // "<time> | b" above "<time> | a".
            this.txtMsg.Text = tmp + str;
        }

        /// <summary>
        /// Releases the components container, if any, only when disposing explicitly, then lets the
        /// base form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtMsg = new RichTextBox();
            this.SuspendLayout();
            // 
            // txtMsg
            // 
            this.txtMsg.Dock = DockStyle.Fill;
            this.txtMsg.Location = new Point(0, 0);
            this.txtMsg.Name = "txtMsg";
            this.txtMsg.Size = new Size(481, 384);
            this.txtMsg.TabIndex = 0;
            this.txtMsg.Text = "";
            // 
            // frmDebugInfo
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(481, 384);
            this.Controls.Add(this.txtMsg);
            this.Name = "frmDebugInfo";
            this.Text = "frmDebugInfo";
            this.Load += new EventHandler(this.frmDebugInfo_Load);
            this.ResumeLayout(false);
        }
    }
}
