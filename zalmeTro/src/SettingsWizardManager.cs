using System.Windows.Forms;
using zalmeTro.Core;

namespace zalmeTro
{
    /// <summary>
    /// Runs the setup dialogs one after another, keeping the collected values here until Commit
    /// writes them to the settings.
    /// </summary>
    class SettingsWizardManager
    {
        private int _playerLimit = Settings.Instance.CopyLimit;
        private int _libraryLimit = Settings.Instance.LibraryLimit;
        /// <summary>
        /// Steps are numbered from 1; the default run covers steps 1 to 4.
        /// </summary>
        private int _curStep = 1;
        private int _maxStep = 4;
        private string _playerPath = "";
        private DialogResult _dialogResult;

        internal SettingsWizardManager()
        {
        }

        internal SettingsWizardManager(int startStep, int maxStep)
        {
            _curStep = startStep;
            _maxStep = maxStep;
        }

        internal DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        internal int PlayerLimit
        {
            get { return _playerLimit; }
            set { _playerLimit = value; }
        }

        internal int LibraryLimit
        {
            get { return _libraryLimit; }
            set { _libraryLimit = value; }
        }

        internal string PlayerPath
        {
            get { return _playerPath; }
            set { _playerPath = value; }
        }

        internal int CurStep
        {
            get { return _curStep; }
        }

        internal int MaxStep
        {
            get { return _maxStep; }
        }

        internal void Start(IWin32Window owner)
        {
            Show(_curStep, owner);
        }

        private void Show(int step, IWin32Window owner)
        {
            WizItemBase wizItem = null;

            // A step number outside 1 to 4 shows nothing and ends the wizard without saving.
            switch (step)
            {
                case 1:
                    wizItem = new WizPlayerPath(this);
                    break;

                case 2:
                    wizItem = new WizDlLimit(this);
                    break;

                case 3:
                    wizItem = new WizFeeds(this);
                    break;

                case 4:
                    wizItem = new WizAdvancedSettings(this);
                    break;
            }

            if (wizItem != null)
            {
                wizItem.ShowDialog(owner);
                _dialogResult = wizItem.DialogResult;

                // OK saves at once, Yes moves to the next step, and Cancel or any other result
                // stops without saving.
                switch (wizItem.DialogResult)
                {
                    case DialogResult.OK:
                        Commit();
                        break;
                    case DialogResult.Yes:
                        _curStep++;
                        // Each step is shown from inside the previous one, so the earlier dialog
                        // is disposed only after every later step has closed.
                        Show(_curStep, owner);
                        break;
                    case DialogResult.Cancel:
                        break;
                }
                wizItem.Dispose();
            }
        }

        /// <summary>
        /// Marks the wizard as run and saves the settings, so it will not run again at the next
        /// startup.
        /// </summary>
        internal void Commit()
        {
            Settings.Instance.PlayerPath = _playerPath;
            Settings.Instance.CopyLimit = _playerLimit;
            Settings.Instance.LibraryLimit = _libraryLimit;
            Settings.Instance.HasRunWizard = true;
            
			Settings.Instance.Bitrate = BitRate;
            Settings.Instance.Resample = Resample;
            Settings.Instance.Speed = Speed;
            
			Settings.Instance.Save();
        }

        public int BitRate { get; set; } = Settings.Instance.Bitrate;
        public bool Resample { get; set; } = Settings.Instance.Resample;
        public int Speed { get; set; } = Settings.Instance.Speed;
    }
}
