/*
 * Wizard page that sets two limits, one for the player and one for the library. The constructor
 * shows the free space in megabytes under the library and player paths from Settings. It then
 * loads the stored limits into two spin boxes. Each spin box change goes straight to the
 * SettingsWizardManager held by the base class, so this page writes nothing to Settings itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using zalmeTro.Core;

namespace zalmeTro
{
	internal class WizDlLimit : WizItemBase
	{
		private IContainer components;

		private FolderBrowserDialog folderBrowserDialog1;
		private Label lblMaxOnPlayer;
		private NumericUpDown udLimit;
        private Label lblInfo;
        private NumericUpDown udLibSize;
        private Label lblMaxOnLib;
        private Label lblPlayerFreeSpace;
        private Label lblLibraryFreeSpace;
		/// <summary>
		/// Shared instance, used only in the constructor to read free space for the two paths.
		/// </summary>
		private DirectoryOperations Directory = DirectoryOperations.Instance;

		internal WizDlLimit(SettingsWizardManager swm) : base(swm) 
		{
			InitializeComponent();

			// Must run before the free-space lines below, because it sets both free-space labels
			// to a fixed text that they then replace.
			this.SetLocalizedString();

			// The spaces are literal separators. "#" prints no digit for zero, so an empty
			// free-space figure shows no number.
			const string MbUsableMsg = "There is currently {0:### ### ### ###} MB to use.";

			// Converts bytes to whole megabytes, truncated: 5,368,709,120 bytes gives 5120 MB.
			Int64 currentFreeSpaceMb = Directory.FreeSpace(Settings.Instance.LibraryPath) / 1024 / 1024; 
			lblLibraryFreeSpace.Text = string.Format(System.Globalization.NumberFormatInfo.CurrentInfo, MbUsableMsg, currentFreeSpaceMb ); 

			currentFreeSpaceMb = Directory.FreeSpace(Settings.Instance.PlayerPath) / 1024 / 1024; 
			lblPlayerFreeSpace.Text = string.Format(System.Globalization.NumberFormatInfo.CurrentInfo, MbUsableMsg, currentFreeSpaceMb ); 

			// Zero means no limit and is shown as the maximum, 4000. Setting Value fires
			// udLimit_ValueChanged, so the manager then holds 4000, not 0. A stored value outside
			// 50 to 4000 makes Value throw.
			if( Settings.Instance.CopyLimit == 0 ) 
			{
				udLimit.Value = udLimit.Maximum;
			}
			else 
			{
				// If the stored value equals the designer's starting value, 500, Value does not
				// change and no ValueChanged fires, so the manager's PlayerLimit is not set here.
				udLimit.Value = Settings.Instance.CopyLimit;
			}

            // Same rule for the library, with a range of 250 to 15000.
            if (Settings.Instance.LibraryLimit == 0)
			{
				udLibSize.Value = udLibSize.Maximum;
			}
			else 
			{
				// Likewise a stored 5000, the designer's starting value, raises no ValueChanged
				// and leaves the manager's LibraryLimit untouched.
				udLibSize.Value = Settings.Instance.LibraryLimit;
			}

		}

		/// <summary>
		/// Fills the caption and labels from GuiStrings, overriding any text applied from resources
		/// in InitializeComponent.
		/// </summary>
		private void SetLocalizedString() 
		{
			this.Text = GuiStrings.WizDlLimit_Caption;
			lblInfo.Text = GuiStrings.WizDlLimit_Label;
			lblMaxOnPlayer.Text = GuiStrings.WizDlLimit_MaxOnPlayer;
			lblMaxOnLib.Text = GuiStrings.WizDlLimit_MaxOfLib;
			lblLibraryFreeSpace.Text = GuiStrings.WizDlLimit_Available;
			lblPlayerFreeSpace.Text = GuiStrings.WizDlLimit_Available;
		}

		private void udLimit_ValueChanged(object sender, System.EventArgs e)
		{
			// The range 50 to 4000 fits in an int, so the cast cannot overflow.
			_swm.PlayerLimit = (int)udLimit.Value;
		}

        private void udLibSize_ValueChanged(object sender, System.EventArgs e)
		{
            // The range 250 to 15000 fits in an int, so the cast cannot overflow.
            _swm.LibraryLimit = (int)udLibSize.Value;
		}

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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizDlLimit));
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.lblMaxOnPlayer = new System.Windows.Forms.Label();
			this.udLimit = new System.Windows.Forms.NumericUpDown();
			this.lblInfo = new System.Windows.Forms.Label();
			this.udLibSize = new System.Windows.Forms.NumericUpDown();
			this.lblMaxOnLib = new System.Windows.Forms.Label();
			this.lblPlayerFreeSpace = new System.Windows.Forms.Label();
			this.lblLibraryFreeSpace = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.udLimit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udLibSize)).BeginInit();
			this.SuspendLayout();
			// 
			// lblMaxOnPlayer
			// 
			resources.ApplyResources(this.lblMaxOnPlayer, "lblMaxOnPlayer");
			this.lblMaxOnPlayer.Name = "lblMaxOnPlayer";
			// 
			// udLimit
			// 
			this.udLimit.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			resources.ApplyResources(this.udLimit, "udLimit");
			this.udLimit.Maximum = new decimal(new int[] {
            4000,
            0,
            0,
            0});
			this.udLimit.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
			this.udLimit.Name = "udLimit";
			this.udLimit.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
			this.udLimit.ValueChanged += new System.EventHandler(this.udLimit_ValueChanged);
			// 
			// lblInfo
			// 
			resources.ApplyResources(this.lblInfo, "lblInfo");
			this.lblInfo.Name = "lblInfo";
			// 
			// udLibSize
			// 
			this.udLibSize.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			resources.ApplyResources(this.udLibSize, "udLibSize");
			this.udLibSize.Maximum = new decimal(new int[] {
            15000,
            0,
            0,
            0});
			this.udLibSize.Minimum = new decimal(new int[] {
            250,
            0,
            0,
            0});
			this.udLibSize.Name = "udLibSize";
			this.udLibSize.Value = new decimal(new int[] {
            5000,
            0,
            0,
            0});
			this.udLibSize.ValueChanged += new System.EventHandler(this.udLibSize_ValueChanged);
			// 
			// lblMaxOnLib
			// 
			resources.ApplyResources(this.lblMaxOnLib, "lblMaxOnLib");
			this.lblMaxOnLib.Name = "lblMaxOnLib";
			// 
			// lblPlayerFreeSpace
			// 
			resources.ApplyResources(this.lblPlayerFreeSpace, "lblPlayerFreeSpace");
			this.lblPlayerFreeSpace.Name = "lblPlayerFreeSpace";
			// 
			// lblLibraryFreeSpace
			// 
			resources.ApplyResources(this.lblLibraryFreeSpace, "lblLibraryFreeSpace");
			this.lblLibraryFreeSpace.Name = "lblLibraryFreeSpace";
			// 
			// WizDlLimit
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lblLibraryFreeSpace);
			this.Controls.Add(this.lblPlayerFreeSpace);
			this.Controls.Add(this.lblMaxOnLib);
			this.Controls.Add(this.udLibSize);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.lblMaxOnPlayer);
			this.Controls.Add(this.udLimit);
			this.Name = "WizDlLimit";
			this.Controls.SetChildIndex(this.udLimit, 0);
			this.Controls.SetChildIndex(this.lblMaxOnPlayer, 0);
			this.Controls.SetChildIndex(this.lblInfo, 0);
			this.Controls.SetChildIndex(this.udLibSize, 0);
			this.Controls.SetChildIndex(this.lblMaxOnLib, 0);
			this.Controls.SetChildIndex(this.lblPlayerFreeSpace, 0);
			this.Controls.SetChildIndex(this.lblLibraryFreeSpace, 0);
			((System.ComponentModel.ISupportInitialize)(this.udLimit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udLibSize)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
