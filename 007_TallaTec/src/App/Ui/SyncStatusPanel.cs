using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace App.Ui
{
    public sealed partial class SyncStatusPanel : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public SyncStatusPanel()
        {
	        Log.aty();
	        
            this.InitializeComponent();
            this.DataContext = this;
        }

		public string LastCheckText
		{
			get
			{
				DateTime lastActivated = CompromiseChecker.bli().ens();
				return lastActivated != DateTime.MinValue 
					       ? string.Format(StringTable.ano(-30524261), Localizer.btb(StringTable.ano(-30537047)), (lastActivated).ToLocalTime().ToString(StringTable.ano(-30524217))) :
					       Localizer.btb(StringTable.ano(-30537079));
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Log.aty();
			
			CompromiseChecker.bli().bli(new Action(this.OnLastCheckChanged));
			DatabaseManager.bwa().bwc(new Action(this.UpdateVisibility));
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			Log.aty();
			
			CompromiseChecker.bli().blj(new Action(this.OnLastCheckChanged));
			DatabaseManager.bwa().bwd(new Action(this.UpdateVisibility));
		}
        
        private void OnLastCheckChanged()
        {
			this.OnPropertyChanged(StringTable.ano(-30537058));            
        }
                
        private void UpdateVisibility()
        {
	        Log.aty();
	        
            this.Visibility = DatabaseManager.bwa().eqc() == -13 ? Visibility.Visible : Visibility.Collapsed;
        }
        
        private void ShowLogButton_Click(object sender, RoutedEventArgs e)
        {
	        Log.aty();
	        
            this.ShowLogDialog();
        }

        public void ShowLogDialog()
        {
	        Log.aty();
	        
            new ProgressWindow2
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();            
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }                        
        }
    }
}
