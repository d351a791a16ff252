/*
 * A WinForms user control that shows, in a bordered label, how the program is set to connect. The
 * constructor builds the label and stores a fresh CommConfig, but the label keeps its placeholder
 * text until cCommConfig is assigned. Each assignment replaces the stored config and rebuilds the
 * label text from the mode name plus that mode's own settings.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zebra.Communication;

namespace Zebra.UI
{
    /// <summary>
    /// Communication Info Control
    /// </summary>
    public class CommInfoControl : System.Windows.Forms.UserControl
    {
        #region Constructor
        public CommInfoControl()
        {
            // Must run before the label text can be written, since it creates lblCommInfo.
            InitializeComponent();

            //  setup your communication info class
            this._cf = new CommConfig();
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer generated code

        private void InitializeComponent()
        {
            this.lblCommInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblCommInfo
            // 
            this.lblCommInfo.BackColor = System.Drawing.Color.White;
            this.lblCommInfo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblCommInfo.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblCommInfo.Location = new System.Drawing.Point(1, 3);
            this.lblCommInfo.Name = "lblCommInfo";
            this.lblCommInfo.Size = new System.Drawing.Size(167, 41);
            this.lblCommInfo.Text = "lblCommInfo";
            // 
            // CommInfoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.lblCommInfo);
            this.Name = "CommInfoControl";
            this.Size = new System.Drawing.Size(230, 46);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label lblCommInfo;
        #endregion

        private System.ComponentModel.IContainer components;

        private CommConfig _cf;
        /// <summary>
        /// Communication Configuration
        /// </summary>
        public CommConfig cCommConfig
        {
            get { return _cf; }
            set 
            { 
                // The new value is read on the next line, so a null config fails there.
                _cf = value;
                this.lblCommInfo.Text = "Connect via: " + _cf.CommunicationModeName;
                // The mode is an int checked against the enum cast to int; any value matching no
                // case falls to the default prompt.
                switch (_cf.CommunicationMode)
                {
                    case (int)CommConfig.ConnectionMode.TCPIP:
                        // Gives three lines, for example "Connect via: <mode name>", then "IP
                        // Addr: <address>", then "TCP Port: <port>".
                        this.lblCommInfo.Text += "\r\nIP Addr: " + _cf.IpAddress + "\r\n" + "TCP Port: " + _cf.TcpPort;
                        break;
                    case (int)CommConfig.ConnectionMode.Bluetooth:
                        this.lblCommInfo.Text += "\r\nBT Addr: " + _cf.BtAddress + "\r\n" + "Port: " + _cf.BtPort;
                        break;
                    case (int)CommConfig.ConnectionMode.USB:
                        // USB adds only a single port line, so the label shows two lines in all.
                        this.lblCommInfo.Text += "\r\n" + "Port: " + _cf.UsbPort;
                        break;
                    case (int)CommConfig.ConnectionMode.Serial:
                        this.lblCommInfo.Text += "\r\n" + "Port: " + _cf.SerialPort + "\r\n" + "Baud: " + _cf.SerialPortBaudRate;
                        break;
                    default:
                        this.lblCommInfo.Text += "\r\n" + "Please setup communications mode.";
                        break;
                }
            }
        }
    }
}
