using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TallaTec.Properties;

namespace App.Ui
{
    public sealed partial class ColorPickerWindow : Window
    {  
        public ColorPickerWindow()
        {
            Log.aty();
            
            this.InitializeComponent();
            this.Colors = new List<string>( ColorParser.aqq());            
            this.DataContext = this;
        }

        public List<string> Colors { get; private set; }
        public string Color { get; set; }

        public string Symbol { get; set; }
        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.aty();

            base.OnSourceInitialized(e);
            

            WindowHelper.bdn(this);
            WindowPlacement.bwy(this, Settings.Default.SelectColorDialogPlacement2);
        }
        
        private void Window_Activated(object sender, EventArgs e)
        {
            Log.aty();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Log.aty();
            
            this.DialogResult = true;
        }

        private void NoColorButton_Click(object sender, RoutedEventArgs e)
        {
            this.Color = (string) null;
            this.DialogResult = true;
        }

        private void ColorItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Log.aty();
            
            this.DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Log.aty();
            
            Settings.Default.SelectColorDialogPlacement2 = WindowPlacement.bwy(this);
        }
    }
}
