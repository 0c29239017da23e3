using System;
using System.Windows;

namespace App.Ui
{
    public sealed partial class PromptWindow : Window
    {
	    private string Prompt_;
	    private Action LeftButtonAction_;

	    public PromptWindow()
	    {
			Log.aty();
			
		    this.InitializeComponent();
			this.DataContext = this;
	    }

	    public string Prompt
	    {
		    get => this.Prompt_;
		    set => this.Prompt_ = value;
	    }
	    
	    public Action GetOkCallback()
	    {
		    return this.LeftButtonAction_;
	    }

	    public void SetOkCallback(Action callback)
	    {
		    this.LeftButtonAction_ = callback;
	    }

	    private void Window_Loaded(object sender, RoutedEventArgs e)
	    {
		    Log.aty();
		    
		    if (this.GetOkCallback() != null)
		    {
			    this.GetOkCallback().Invoke();
		    }
	    }
    }
}
