/*
 * Shows a wizard page for bitrate, playback speed and resampling, filled from Settings.Instance
 * when the page loads. Each control's change handler writes its value into the
 * SettingsWizardManager held in the inherited _swm field. Only the constructor that takes a
 * manager sets _swm, and every handler writes through it.
 */
using System;
using System.Windows.Forms;
using zalmeTro.Core;

namespace zalmeTro
{
    internal class WizAdvancedSettings : WizItemBase
    {
        private System.ComponentModel.IContainer components;
        private Label lblConnectInfo;
        private CheckBox chkResample;
        private Label label1;
        private ComboBox cboBitRate;
        private Label label2;
        private NumericUpDown udSpeed;
        /// <summary>
        /// Opened only by btnPlayerFolder_Click.
        /// </summary>
        private OpenFileDialog openFileDialog1;

        internal WizAdvancedSettings()
        {
            InitializeComponent();
        }

        internal WizAdvancedSettings(SettingsWizardManager swm)
            : base(swm)
        {
            // The base constructor has already set _swm and built the button row; this adds this
            // page's own controls.
            InitializeComponent();
        }

        /// <summary>
        /// Zero in the stored settings means unset. Speed must lie within 50 to 200, or assigning
        /// udSpeed.Value throws. Each assignment that changes a control fires its handler below,
        /// which copies the value into _swm; a control left as it was keeps the stored value that
        /// _swm starts with.
        /// </summary>
        private void WizAdvancedSettings_Load(object sender, EventArgs e)
        {
            // default to 128kbps if not set
            cboBitRate.Text = (Settings.Instance.Bitrate == 0) ? "128" : Settings.Instance.Bitrate.ToString();
            // default to 100% if not set
            udSpeed.Value = (Settings.Instance.Speed == 0) ? 100 : Settings.Instance.Speed;
            chkResample.Checked = Settings.Instance.Resample;
        }

        /// <summary>
        /// Shows the dialog modally; neither the chosen file name nor the dialog result is read
        /// here.
        /// </summary>
        private void btnPlayerFolder_Click(object sender, EventArgs e)
        {
            openFileDialog1.ShowDialog();
        }

        private void cboBitRate_TextChanged(object sender, EventArgs e)
        {
            // Picked or typed, whole-number text is taken; other text, such as an empty box while
            // typing, leaves the last bitrate.
            int bitRate;
            if (int.TryParse(cboBitRate.Text, out bitRate)) { _swm.BitRate = bitRate; }
        }

        private void chkResample_CheckedChanged(object sender, EventArgs e)
        {
            _swm.Resample = chkResample.Checked;
        }

        private void udSpeed_ValueChanged(object sender, EventArgs e)
        {
            // The cast drops any fraction, and the 50 to 200 range set in InitializeComponent
            // keeps the stored speed within those bounds.
            _swm.Speed = (int)udSpeed.Value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls from this form's resources, adds four preset bitrate entries, and
        /// wires the handlers. Setting udSpeed's designer value of 150 does not write to _swm,
        /// because ValueChanged is attached only afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizAdvancedSettings));
            this.lblConnectInfo = new Label();
            this.chkResample = new CheckBox();
            this.label1 = new Label();
            this.cboBitRate = new ComboBox();
            this.label2 = new Label();
            this.udSpeed = new NumericUpDown();
            this.openFileDialog1 = new OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.udSpeed)).BeginInit();
            this.SuspendLayout();
            // 
            // lblConnectInfo
            // 
            resources.ApplyResources(this.lblConnectInfo, "lblConnectInfo");
            this.lblConnectInfo.Name = "lblConnectInfo";
            // 
            // chkResample
            // 
            resources.ApplyResources(this.chkResample, "chkResample");
            this.chkResample.Name = "chkResample";
            this.chkResample.UseVisualStyleBackColor = true;
            this.chkResample.CheckedChanged += new EventHandler(this.chkResample_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cboBitRate
            // 
            this.cboBitRate.FormattingEnabled = true;
            this.cboBitRate.Items.AddRange(new object[] {
                resources.GetString("cboBitRate.Items"),
                resources.GetString("cboBitRate.Items1"),
                resources.GetString("cboBitRate.Items2"),
                resources.GetString("cboBitRate.Items3")});
            resources.ApplyResources(this.cboBitRate, "cboBitRate");
            this.cboBitRate.Name = "cboBitRate";
            this.cboBitRate.TextChanged += new EventHandler(this.cboBitRate_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // udSpeed
            // 
            resources.ApplyResources(this.udSpeed, "udSpeed");
            this.udSpeed.Maximum = new decimal(new int[] { 200, 0, 0, 0 });
            this.udSpeed.Minimum = new decimal(new int[] { 50, 0, 0, 0 });
            this.udSpeed.Name = "udSpeed";
            this.udSpeed.Value = new decimal(new int[] { 150, 0, 0, 0 });
            this.udSpeed.ValueChanged += new EventHandler(this.udSpeed_ValueChanged);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // WizAdvancedSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.udSpeed);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cboBitRate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkResample);
            this.Controls.Add(this.lblConnectInfo);
            this.Name = "WizAdvancedSettings";
            this.Load += new EventHandler(this.WizAdvancedSettings_Load);
            this.Controls.SetChildIndex(this.lblConnectInfo, 0);
            this.Controls.SetChildIndex(this.chkResample, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.cboBitRate, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.udSpeed, 0);
            ((System.ComponentModel.ISupportInitialize)(this.udSpeed)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
