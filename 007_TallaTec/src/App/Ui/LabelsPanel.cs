using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using TallaTec;

namespace App.Ui
{
	public sealed partial class LabelsPanel : UserControl, INotifyPropertyChanged
	{
        private bool UpdatingLabels_;
        private LabelSource Labels_;
        private AccountEntry SelectedLabel_;

        public event PropertyChangedEventHandler PropertyChanged;
        
        public LabelsPanel()
        {
	        Log.aty();
		      
	        this.InitializeComponent();
	        this.DataContext = this;

	        this.LoadLabels();
        }

		public LabelSource Labels
		{
			get => this.Labels_;
			private set
            {
                if (Labels_ != value)
                {
                    Labels_ = value;
                    this.OnPropertyChanged(nameof(Labels));
                }
			}
		}

		public AccountEntry SelectedLabel
		{
			get => this.SelectedLabel_;
			set
			{	                
                if (this.SelectedLabel_ != value)
                {
	                Log.atx(StringTable.ano(-30465690) + (value != null ? value.Id : -1).ToString());
	                
                    this.SelectedLabel_ = value;
                    this.OnPropertyChanged(nameof(SelectedLabel));
                }
                if (!this.UpdatingLabels_ && value != null)
                {
                    DatabaseManager.bwa().bwb(value.Id);
                }
                this.ScrollToSelectedLabel();
                
            }
		}

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Log.aty();
            
            DatabaseManager.bwa().bwa(new Action(this.ReloadLabels));
            DatabaseManager.bwa().bwc(new Action(this.SelectDefaultLabel));
            this.LabelList.ItemContainerGenerator.StatusChanged += this.ItemContainerGenerator_StatusChanged;                    
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Log.aty();

            DatabaseManager.bwa().bwb(new Action(this.ReloadLabels));
            DatabaseManager.bwa().bwd(new Action(this.SelectDefaultLabel));
        }

        public bool SelectLabelById(int id)
        {
	        Log.aty(id);
	        
            AccountEntry label = this.Labels.Find((Predicate<AccountEntry>) (item => item.Id == id));
            if (label != null)
            {
                this.SelectedLabel = label;
                return true;
            }
            return false;
        }

        private void ShareCardsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
	        Log.aty();
	        
	        ShareDialogs.aqj(Window.GetWindow(this), CardService.caf().Cards, StringTable.ano(-30489752));
        }

        private void RemoveLabelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			
			if (MessageBoxHelper.ajy(Localizer.btb(StringTable.ano(-30465371)), StringTable.ano(-30529754), Localizer.btb(StringTable.ano(-30525742)), Localizer.btb(StringTable.ano(-30525911)), MessageBoxImage.Exclamation) != MessageBoxResult.OK)
			{
				return;
			}
			
			Mouse.OverrideCursor = Cursors.Wait;								
			DatabaseManager.bwa().eqe();
			Mouse.OverrideCursor = (Cursor) null;
        }

        private void RenameLabelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
	        Log.aty();
        
            InputDialog dialog = new InputDialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.Title = Localizer.btb(StringTable.ano(-30465348));
            dialog.Prompt = Localizer.btb(StringTable.ano(-30465385));
            dialog.Text = this.SelectedLabel.Name;
            
            bool? opt = dialog.ShowDialog();

            if (opt == true)
            {
                DatabaseManager.bwa().bwa(dialog.Text);
            }
        }

        private void SetLabelColorCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();

			var colorWindow = new ColorPickerWindow
			{
				Color = this.SelectedLabel.Color,				
				Owner = Window.GetWindow(this),
			};	
			
			bool? opt = colorWindow.ShowDialog();
			
			if (opt == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				DatabaseManager.bwa().bwb(colorWindow.Color);
				Mouse.OverrideCursor = (Cursor) null;						
			}
		}

		private void PinToTopCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
	        Log.aty();
	        
			Mouse.OverrideCursor = Cursors.Wait;			
			DatabaseManager.bwa().bwa(!this.SelectedLabel.IsPinToTop);
			Mouse.OverrideCursor = (Cursor) null;			       
        }

		private void DeleteLabelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			
			this.DeleteLabelWithConfirmation();            
		}

		public void DeleteLabelWithConfirmation()
		{
			Log.aty();
			
			if (MessageBox.Show(
				Localizer.btb(StringTable.ano(-30465303)),
				StringTable.ano(-30529754), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Wait;			            
            DatabaseManager.bwa().bwb();
			Mouse.OverrideCursor = (Cursor) null;
        }
        
        private void ResetUsageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
	        Log.aty();
	        
            Mouse.OverrideCursor = Cursors.Wait;
            UsageTracker.aod().aod(0);
            Mouse.OverrideCursor = (Cursor) null;
        }

		private void RunLabelActionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Log.aty();
			
			if (MessageBoxHelper.ajy(Localizer.btb(StringTable.ano(-30465343)), StringTable.ano(-30529754), Localizer.btb(StringTable.ano(-30532877)), Localizer.btb(StringTable.ano(-30525911)), MessageBoxImage.Question) != MessageBoxResult.OK)
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Wait;			            		            
            DatabaseManager.bwa().bwc();
			Mouse.OverrideCursor = (Cursor) null;
        }
        private void ShareCardsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (CardService.caf().Cards.Count == 0)
            {
                return;
            }
            e.CanExecute = true;
        }

        private void RemoveLabelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedLabel != null && !this.SelectedLabel.__n9241a06e2e3f1cef969f81d7();
        }
        
        private void RenameLabelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedLabel != null && !this.SelectedLabel.__n9241a06e2e3f1cef969f81d7();
        }

		private void SetLabelColorCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedLabel != null && !this.SelectedLabel.__n9241a06e2e3f1cef969f81d7();
        }

		private void PinToTopCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
	        e.CanExecute = this.SelectedLabel != null && !this.SelectedLabel.__n9241a06e2e3f1cef969f81d7();
        }

		private void DeleteLabelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedLabel != null && this.SelectedLabel.Id == -3 && this.SelectedLabel.l1lilliIililI != 0;
        }
        private void ResetUsageCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedLabel != null && this.SelectedLabel.Id == -11 && this.SelectedLabel.l1lilliIililI != 0;
        }

        private void RunLabelActionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedLabel != null && this.SelectedLabel.Id == -2;
        }
        
        private void LabelItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
	        Log.aty();
	        
	        if (this.SelectedLabel == null || this.SelectedLabel.__n9241a06e2e3f1cef969f81d7())
            {
                return;
            }
            
            this.RenameLabelCommand_Executed(this, null);
			
			e.Handled = true;
		}
                
        private void LoadLabels()
        {
	        Log.aty();
	        
	        this.UpdatingLabels_ = true;
	        
	        this.Labels = DatabaseManager.bwa().Labels;
            this.SelectedLabel = this.Labels.Find((Predicate<AccountEntry>) (item => item.IsAll()));

            this.UpdatingLabels_ = false;
        }

        private void ReloadLabels()
        {
	        Log.aty();
	        
            bool hasFocus = this.LabelList.IsFocused;
            
            this.LoadLabels();
            
            if (hasFocus)
            {
	            this.LabelList.Focus();
			}                                    
        }
        
        private void SelectDefaultLabel()
        {
	        Log.aty();
	        
            this.SelectedLabel = this.Labels.Find((Predicate<AccountEntry>) (item => item.IsSelected()));            
        }

		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			if (this.LabelList.IsFocused)
			{
				this.FocusSelectedItem();
			}				                                    
		}
		
		private void FocusSelectedItem()
		{
			if (this.LabelList == null || this.SelectedLabel == null)
			{
				return;
			}
			
			ListBoxItem item = (ListBoxItem)this.LabelList.ItemContainerGenerator.ContainerFromItem(this.SelectedLabel);

			if (item != null && !item.IsFocused)
            {
				item.Focus();
			}
		}
		
		private void ScrollToSelectedLabel()
		{
			if (this.LabelList == null || this.SelectedLabel == null)
			{
				return;
			}
			
			this.LabelList.ScrollIntoView(this.SelectedLabel);
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        private void GroupExpander_Expanded(object sender, RoutedEventArgs e)
        {
	        Log.aty();
	        
            CardIcon sidebarState = CardCatalog.bng(this.GetGroupName(sender));
            if (sidebarState == null)
            {
                return;
            }
            sidebarState.__n0b72d14291dfbb9a01e371e6(true);                            
        }

        private string GetGroupName(object sender)
        {
	        FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {	                          
                CollectionViewGroup cvg = fe.DataContext as CollectionViewGroup;
                if (cvg != null)
                {	
	                return cvg.Name.ToString();
                }
            }
            return null;
        }
        
        private void GroupExpander_Collapsed(object sender, RoutedEventArgs e)
        {
	        Log.aty();
	        
            CardIcon sidebarState = CardCatalog.bng(this.GetGroupName(sender));
            if (sidebarState == null)
            {
	            return;
            }
            sidebarState.__n0b72d14291dfbb9a01e371e6(false);            
        }
		
		private void GroupGrid_Loaded(object sender, RoutedEventArgs e)
        {
			FrameworkElement fe;
			
			fe = sender as FrameworkElement;
			if (fe == null)
			{
				return;
			}
			
			CardIcon sidebarState = CardCatalog.bng(this.GetGroupName(sender));
			if (sidebarState == null)
			{
				return;
			}
			Expander expander = (Expander) fe.FindName(StringTable.ano(-30465313));
			expander.IsExpanded = sidebarState.__n0b72d14291dfbb9a01e371e6();
        }
    }
}
