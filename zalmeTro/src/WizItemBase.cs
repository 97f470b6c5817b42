/*
 * Provides the base form for each wizard page: a fixed tool window with no control box and a
 * button row in the bottom-right corner. Subclasses call the manager-taking constructor and then
 * add their own controls above the row. The manager's CurStep and MaxStep decide whether Next or
 * OK shows. Paint draws an etched line over the row, and Resize moves the row so the line follows
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace zalmeTro
{
    internal class WizItemBase : BaseForm
    {
        /// <summary>
        /// Set once by the manager-taking constructor, and read by subclasses as the shared place
        /// their settings go; it stays null under the parameterless constructor.
        /// </summary>
        protected SettingsWizardManager _swm;

        private System.ComponentModel.IContainer components;
        private zalmeTro.Controls.FlatButton btnNext;
        private zalmeTro.Controls.FlatButton btnOK;
        private zalmeTro.Controls.FlatButton btnCancel;
        private FlowLayoutPanel flowLayoutPanel1;

        /// <summary>
        /// Leaves _swm null and hides neither Next nor OK.
        /// </summary>
        internal WizItemBase()
        {
            // This call is required by the Windows Form Designer.
            if (!DesignMode)
            {
                InitializeComponent();
            }
        }

        internal WizItemBase(SettingsWizardManager swm)
        {
            _swm = swm;
            InitializeComponent();

            // Runs after InitializeComponent, so the buttons exist and their resource text gets
            // replaced.
            SetLocalizedString();

            // Exactly one of Next and OK shows beside Cancel. Next returns DialogResult.Yes and OK
            // returns DialogResult.OK, so the caller can tell advancing from finishing.
            if (_swm.CurStep == _swm.MaxStep)
            {
                // last step
                btnNext.Visible = false;
            }
            else
            {
                btnOK.Visible = false;
            }
        }

        /// <summary>
        /// Replaces the button text loaded from resources with the strings from GuiStrings.
        /// </summary>
        private void SetLocalizedString()
        {
            btnNext.Text = GuiStrings.WizItemBase_ButtonNext;
            btnOK.Text = GuiStrings.WizItemBase_ButtonOk;
            btnCancel.Text = GuiStrings.WizItemBase_ButtonCancel;
        }

        /// <summary>
        /// Runs on every repaint and reads flowLayoutPanel1.Top, so the separator stays on the row
        /// after WizItemBaseResize has moved it.
        /// </summary>
        private void WizItemBase_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // Two one-pixel lines, dark above light, form an etched separator just above the
            // button row, inset 5 pixels from each side.
            int y = flowLayoutPanel1.Top - 1;
            g.DrawLine(SystemPens.ControlLightLight, 5, y, ClientRectangle.Right - 5, y);

            y = flowLayoutPanel1.Top - 2;
            g.DrawLine(SystemPens.ControlDark, 5, y, ClientRectangle.Right - 5, y);
        }

        private void WizItemBaseResize(object sender, EventArgs e)
        {
            // Keeps the button row in the bottom-right corner. For example, a 400x300 client area
            // with a 240x40 panel gives Left 160 and Top 260.
            flowLayoutPanel1.Left = ClientSize.Width - flowLayoutPanel1.Width;
            flowLayoutPanel1.Top = ClientSize.Height - flowLayoutPanel1.Height;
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
        /// Adds Cancel, OK and Next to the panel in that order, which fixes their order in the row.
        /// A FlowLayoutPanel skips hidden controls, so the hidden one of OK and Next leaves no gap.
        /// Each button's DialogResult closes a modally shown page with that result.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizItemBase));
            this.btnNext = new zalmeTro.Controls.FlatButton();
            this.btnOK = new zalmeTro.Controls.FlatButton();
            this.btnCancel = new zalmeTro.Controls.FlatButton();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.BackColor = Color.Khaki;
            this.btnNext.DialogResult = DialogResult.Yes;
            this.btnNext.FlatAppearance.BorderColor = Color.DarkGray;
            this.btnNext.FlatAppearance.MouseDownBackColor = Color.DarkKhaki;
            this.btnNext.FlatAppearance.MouseOverBackColor = Color.DarkGoldenrod;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackColor = Color.Khaki;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.FlatAppearance.BorderColor = Color.DarkGray;
            this.btnOK.FlatAppearance.MouseDownBackColor = Color.DarkKhaki;
            this.btnOK.FlatAppearance.MouseOverBackColor = Color.DarkGoldenrod;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOK);
            this.flowLayoutPanel1.Controls.Add(this.btnNext);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackColor = Color.Khaki;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.FlatAppearance.BorderColor = Color.DarkGray;
            this.btnCancel.FlatAppearance.MouseDownBackColor = Color.DarkKhaki;
            this.btnCancel.FlatAppearance.MouseOverBackColor = Color.DarkGoldenrod;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // WizItemBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "WizItemBase";
            this.Paint += new PaintEventHandler(this.WizItemBase_Paint);
            this.Resize += new EventHandler(this.WizItemBaseResize);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
