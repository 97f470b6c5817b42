/*
 * Wizard page for managing the feeds held in Settings.Instance.Feeds, and on load the grid binds
 * to that feeds table. Typing a URL enables Add, which opens ConfirmNewFeed with the typed text.
 * Selecting rows enables Delete, which removes each selected feed through Feed.DeleteFeed, using
 * the value in the row's first cell. The page does nothing with the SettingsWizardManager passed
 * to it beyond handing it to the base class.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using zalmeTro.Core;
using zalmeTro.Core.Feeds;
using zalmeTro.Feeds;
using quavaRen;

namespace zalmeTro
{
	internal class WizFeeds : WizItemBase
	{
		private IContainer components;
		/// <summary>
		/// Its text is passed untrimmed to ConfirmNewFeed, and whether it is empty decides if Add
		/// is enabled.
		/// </summary>
		private TextBox txtUrl;
		private ToolTip toolTip1;
		private Label label2;
		private Label label1;
        private zalmeTro.Controls.FlatButton btnAdd;
        private zalmeTro.Controls.FlatButton btnDelete;
        /// <summary>
        /// Rows use full-row selection, and the user cannot add or delete rows in the grid
        /// directly, so removal goes through the Delete button.
        /// </summary>
        private DataGridView grdFeeds;
        private DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn urlDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn lastFetchDateDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn rssFeedIDDataGridViewTextBoxColumn;
        private BindingSource feedsDTDataTableBindingSource;
        private DataGridViewTextBoxColumn feedOrderDataGridViewTextBoxColumn;
        
		internal WizFeeds(SettingsWizardManager swm):base(swm)
		{
			InitializeComponent();
			label1.Text = GuiStrings.FeedManager_ToAdd;
			label2.Text = GuiStrings.FeedManager_ToDelete;
			btnAdd.Text = GuiStrings.FeedManager_Add;
			btnDelete.Text = GuiStrings.FeedManager_Delete;
            // Replaces the designer's DarkGoldenrod header color, and it takes effect because
            // EnableHeadersVisualStyles is false.
            this.grdFeeds.ColumnHeadersDefaultCellStyle.BackColor = BaseForm.FlatOverColor;
		}

        private void WizFeedsLoad(object sender, EventArgs e)
        {
            // Replaces the designer's typed binding source. With AutoGenerateColumns off, only the
            // five designed columns show, matched by DataPropertyName.
            this.grdFeeds.DataSource = Settings.Instance.Feeds.FeedsDT;
        }

		/// <summary>
		/// Whatever the dialog result, the box is cleared, which disables Add again. Errors are
		/// only logged, and the cursor is reset after the catch.
		/// </summary>
		private void BtnAddClick(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			try
			{
				using (ConfirmNewFeed dlg = new ConfirmNewFeed(txtUrl.Text))
				{
					dlg.ShowDialog(this);
				}
				txtUrl.Text = "";
			}
			catch (Exception ex)
			{ 
                Log.Msg(ex.ToString()); 
            }
			this.Cursor = Cursors.Default;
		}

		private void TxtUrlTextChanged(object sender, EventArgs e)
		{
			// Only an empty box disables Add, so spaces alone count as text.
			btnAdd.Enabled = txtUrl.Text != "";
		}

		private void GrdFeedsSelectionChanged(object sender, EventArgs e)
		{
			// Any selection change enables Delete, including one that leaves nothing selected, in
			// which case the delete loop runs zero times.
			btnDelete.Enabled = true;
		}

		private void BtnDeleteClick(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
            foreach( DataGridViewRow currentRow in this.grdFeeds.SelectedRows) 
            {
                // Cells[0] is the Name column by collection index. Reordering columns by the user
                // changes only their display order, not this index.
                Feed.DeleteFeed( currentRow.Cells[0].Value.ToString() );
            }
			this.Cursor = Cursors.Default;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// Here components owns toolTip1 and the binding source, so both are disposed
					// with it.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizFeeds));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnAdd = new zalmeTro.Controls.FlatButton();
            this.btnDelete = new zalmeTro.Controls.FlatButton();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.grdFeeds = new System.Windows.Forms.DataGridView();
            this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.urlDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lastFetchDateDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rssFeedIDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.feedOrderDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.feedsDTDataTableBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.grdFeeds)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.feedsDTDataTableBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            resources.ApplyResources(this.btnAdd, "btnAdd");
            this.btnAdd.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.btnAdd.FlatAppearance.MouseDownBackColor = System.Drawing.Color.DarkKhaki;
            this.btnAdd.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGoldenrod;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.BtnAddClick);
            // 
            // btnDelete
            // 
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.btnDelete.FlatAppearance.MouseDownBackColor = System.Drawing.Color.DarkKhaki;
            this.btnDelete.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGoldenrod;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.BtnDeleteClick);
            // 
            // txtUrl
            // 
            resources.ApplyResources(this.txtUrl, "txtUrl");
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.TextChanged += new System.EventHandler(this.TxtUrlTextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // grdFeeds
            // 
            this.grdFeeds.AllowUserToAddRows = false;
            this.grdFeeds.AllowUserToDeleteRows = false;
            this.grdFeeds.AllowUserToOrderColumns = true;
            this.grdFeeds.AutoGenerateColumns = false;
            this.grdFeeds.BackgroundColor = System.Drawing.Color.Khaki;
            this.grdFeeds.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.DarkGoldenrod;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 9.75F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.grdFeeds.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.grdFeeds.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdFeeds.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameDataGridViewTextBoxColumn,
            this.urlDataGridViewTextBoxColumn,
            this.lastFetchDateDataGridViewTextBoxColumn,
            this.rssFeedIDDataGridViewTextBoxColumn,
            this.feedOrderDataGridViewTextBoxColumn});
            this.grdFeeds.DataSource = this.feedsDTDataTableBindingSource;
            this.grdFeeds.EnableHeadersVisualStyles = false;
            resources.ApplyResources(this.grdFeeds, "grdFeeds");
            this.grdFeeds.Name = "grdFeeds";
            this.grdFeeds.RowHeadersVisible = false;
            this.grdFeeds.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdFeeds.SelectionChanged += new System.EventHandler(this.GrdFeedsSelectionChanged);
            // 
            // nameDataGridViewTextBoxColumn
            // 
            this.nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
            resources.ApplyResources(this.nameDataGridViewTextBoxColumn, "nameDataGridViewTextBoxColumn");
            this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
            // 
            // urlDataGridViewTextBoxColumn
            // 
            this.urlDataGridViewTextBoxColumn.DataPropertyName = "Url";
            resources.ApplyResources(this.urlDataGridViewTextBoxColumn, "urlDataGridViewTextBoxColumn");
            this.urlDataGridViewTextBoxColumn.Name = "urlDataGridViewTextBoxColumn";
            // 
            // lastFetchDateDataGridViewTextBoxColumn
            // 
            this.lastFetchDateDataGridViewTextBoxColumn.DataPropertyName = "LastFetchDate";
            resources.ApplyResources(this.lastFetchDateDataGridViewTextBoxColumn, "lastFetchDateDataGridViewTextBoxColumn");
            this.lastFetchDateDataGridViewTextBoxColumn.Name = "lastFetchDateDataGridViewTextBoxColumn";
            // 
            // rssFeedIDDataGridViewTextBoxColumn
            // 
            this.rssFeedIDDataGridViewTextBoxColumn.DataPropertyName = "RssFeedID";
            resources.ApplyResources(this.rssFeedIDDataGridViewTextBoxColumn, "rssFeedIDDataGridViewTextBoxColumn");
            this.rssFeedIDDataGridViewTextBoxColumn.Name = "rssFeedIDDataGridViewTextBoxColumn";
            // 
            // feedOrderDataGridViewTextBoxColumn
            // 
            this.feedOrderDataGridViewTextBoxColumn.DataPropertyName = "FeedOrder";
            resources.ApplyResources(this.feedOrderDataGridViewTextBoxColumn, "feedOrderDataGridViewTextBoxColumn");
            this.feedOrderDataGridViewTextBoxColumn.Name = "feedOrderDataGridViewTextBoxColumn";
            // 
            // feedsDTDataTableBindingSource
            // 
            this.feedsDTDataTableBindingSource.DataSource = typeof(zalmeTro.Core.FeedsDS.FeedsDTDataTable);
            // 
            // WizFeeds
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grdFeeds);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.txtUrl);
            this.Name = "WizFeeds";
            this.Load += new System.EventHandler(this.WizFeedsLoad);
            this.Controls.SetChildIndex(this.txtUrl, 0);
            this.Controls.SetChildIndex(this.btnAdd, 0);
            this.Controls.SetChildIndex(this.btnDelete, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.grdFeeds, 0);
            ((System.ComponentModel.ISupportInitialize)(this.grdFeeds)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.feedsDTDataTableBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
