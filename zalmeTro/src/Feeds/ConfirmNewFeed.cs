/*
 * Opens a dialog for one feed address: the constructor reads the feed at once and shows its name,
 * item count and date range, and the user sets a number of days. OK then stores the address with a
 * start date that many days back. A feed that cannot be read leaves OK disabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using zalmeTro.Core.Feeds;

namespace zalmeTro.Feeds
{
    /// <summary>
    /// Shows what a feed holds and asks how old its items may be; OK stores the feed.
    /// </summary>
    internal class ConfirmNewFeed : BaseForm
    {
        private readonly string _url;
        private readonly Feed _feed;
        private Label lblName;
        private Label lblContains;
        private Label lblHowOld;
        private NumericUpDown udDays;
        private zalmeTro.Controls.FlatButton btnOK;
        private zalmeTro.Controls.FlatButton btnCancel;

        internal ConfirmNewFeed(string url)
        {
            _url = url;
            InitializeComponent();
            lblHowOld.Text = GuiStrings.ConfirmNewFeed_HowOld;
            btnOK.Text = GuiStrings.WizItemBase_ButtonOk;
            btnCancel.Text = GuiStrings.WizItemBase_ButtonCancel;

            _feed = Feed.GetFeed(url);
            if (_feed == null)
            {
                // Not an RSS feed: there is nothing to store.
                lblName.Text = url;
                btnOK.Enabled = false;
                return;
            }

            DateTime first, last;
            int count;
            // first and last are shown only when count is above zero, so 3 items put 3 and the two
            // short dates in the label, while 0 items put only the count.
            _feed.ItemsMetaData(out first, out last, out count);
            lblName.Text = _feed.Name();
            lblContains.Text = GuiStrings.ConfirmNewFeed_Contains + " " + count
                + (count > 0 ? string.Format(" ({0:d} - {1:d})", first, last) : "");
        }

        private void BtnOkClick(object sender, EventArgs e)
        {
            // udDays runs from 0 to 365 and starts at 7, so by default the date passed is today at
            // midnight minus seven days. _feed is not null here, because OK is disabled when it
            // is.
            Feed.AddFeed(_url, _feed.Name(), DateTime.Today.AddDays(-(double)udDays.Value));
        }

        private void InitializeComponent()
        {
            this.lblName = new Label();
            this.lblContains = new Label();
            this.lblHowOld = new Label();
            this.udDays = new NumericUpDown();
            this.btnOK = new zalmeTro.Controls.FlatButton();
            this.btnCancel = new zalmeTro.Controls.FlatButton();
            ((System.ComponentModel.ISupportInitialize)(this.udDays)).BeginInit();
            this.SuspendLayout();
            this.lblName.Font = new Font(this.Font, FontStyle.Bold);
            this.lblName.Location = new Point(12, 12);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(396, 23);
            this.lblContains.Location = new Point(12, 40);
            this.lblContains.Name = "lblContains";
            this.lblContains.Size = new Size(396, 23);
            this.lblHowOld.Location = new Point(12, 74);
            this.lblHowOld.Name = "lblHowOld";
            this.lblHowOld.Size = new Size(300, 23);
            this.udDays.Location = new Point(318, 72);
            this.udDays.Maximum = new decimal(new int[] { 365, 0, 0, 0 });
            this.udDays.Name = "udDays";
            this.udDays.Size = new Size(90, 23);
            this.udDays.Value = new decimal(new int[] { 7, 0, 0, 0 });
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.FlatAppearance.MouseOverBackColor = BaseForm.FlatOverColor;
            this.btnOK.Location = new Point(222, 112);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(90, 28);
            this.btnOK.Click += new EventHandler(this.BtnOkClick);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.FlatAppearance.MouseOverBackColor = BaseForm.FlatOverColor;
            this.btnCancel.Location = new Point(318, 112);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(90, 28);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(420, 152);
            this.Controls.AddRange(new Control[] { this.lblName, this.lblContains, this.lblHowOld, this.udDays, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmNewFeed";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "zalmeTro";
            ((System.ComponentModel.ISupportInitialize)(this.udDays)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
