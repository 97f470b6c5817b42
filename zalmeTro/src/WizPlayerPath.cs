/*
 * A settings-wizard page for choosing a player folder. On load the text box is filled from
 * Settings.Instance.PlayerPath, and every change to it, whether typed or picked through the folder
 * dialog, is copied straight into the wizard manager's PlayerPath.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using zalmeTro.Core;

namespace zalmeTro
{
	internal class WizPlayerPath : WizItemBase
	{
		private IContainer components;
        private zalmeTro.Controls.FlatButton btnPlayerFolder;
        private TextBox txtPlayerFolder;
		private Label lblPath;
		private Label lblConnectInfo;
		private FolderBrowserDialog folderBrowserDialog1;

		#region Construction
		
		/// <summary>
		/// Skips SetLocalizedStrings, so the labels and caption keep the resource texts from
		/// InitializeComponent.
		/// </summary>
		internal WizPlayerPath()
		{
			InitializeComponent();
		}
        
		internal WizPlayerPath( SettingsWizardManager swm ) 
            : base( swm )
		{
			InitializeComponent();
			// Must run after InitializeComponent, which creates the labels and would otherwise
			// overwrite these texts through ApplyResources.
			this.SetLocalizedStrings();
		}
		#endregion
		
		private void SetLocalizedStrings() 
        {
			lblConnectInfo.Text = GuiStrings.WizPlayerPath_Connect;
			this.Text = GuiStrings.WizPlayerPath_Caption;
			lblPath.Text = GuiStrings.WizPlayerPath_Path;
		}

		private void WizPlayerPath_Load(object sender, System.EventArgs e)
		{
			txtPlayerFolder.Text = Settings.Instance.PlayerPath;
		}

		private void txtPlayerFolder_TextChanged(object sender, System.EventArgs e)
		{
			// Also fires when Load fills the box, so the manager receives the stored path even if
			// the user edits nothing.
			_swm.PlayerPath = txtPlayerFolder.Text;
		}
		
		private void btnPlayerFolder_Click(object sender, System.EventArgs e)
		{
			// Cancel leaves the text, and so the manager's value, unchanged.
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				txtPlayerFolder.Text = folderBrowserDialog1.SelectedPath;
			}
		}
		
		#region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
				
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizPlayerPath));
            this.txtPlayerFolder = new System.Windows.Forms.TextBox();
            this.lblPath = new System.Windows.Forms.Label();
            this.lblConnectInfo = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnPlayerFolder = new zalmeTro.Controls.FlatButton();
            this.SuspendLayout();
            // 
            // txtPlayerFolder
            // 
            resources.ApplyResources(this.txtPlayerFolder, "txtPlayerFolder");
            this.txtPlayerFolder.Name = "txtPlayerFolder";
            this.txtPlayerFolder.TextChanged += new System.EventHandler(this.txtPlayerFolder_TextChanged);
            // 
            // btnPlayerFolder
            // 
            resources.ApplyResources(this.btnPlayerFolder, "btnPlayerFolder");
            this.btnPlayerFolder.Name = "btnPlayerFolder";
            this.btnPlayerFolder.UseVisualStyleBackColor = true;
            this.btnPlayerFolder.Click += new System.EventHandler(this.btnPlayerFolder_Click);
            // 
            // lblPath
            // 
            resources.ApplyResources(this.lblPath, "lblPath");
            this.lblPath.Name = "lblPath";
            // 
            // lblConnectInfo
            // 
            resources.ApplyResources(this.lblConnectInfo, "lblConnectInfo");
            this.lblConnectInfo.Name = "lblConnectInfo";
            // 
            // WizPlayerPath
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblConnectInfo);
            this.Controls.Add(this.txtPlayerFolder);
            this.Controls.Add(this.btnPlayerFolder);
            this.Controls.Add(this.lblPath);
            this.Name = "WizPlayerPath";
            this.Load += new System.EventHandler(this.WizPlayerPath_Load);
            this.Controls.SetChildIndex(this.lblPath, 0);
            this.Controls.SetChildIndex(this.btnPlayerFolder, 0);
            this.Controls.SetChildIndex(this.txtPlayerFolder, 0);
            this.Controls.SetChildIndex(this.lblConnectInfo, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
