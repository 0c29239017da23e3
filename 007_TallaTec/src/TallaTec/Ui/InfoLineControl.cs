/*
 * Hosts a line with a main and an extra button and re-raises each button's click as a public
 * event, passing the original sender and arguments through; with no subscriber a click goes no
 * further.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using TallaTec.Support;

namespace TallaTec.Ui
{
  public partial class InfoLineControl : UserControl
  {
    [PublicAPI] public event EventHandler MainButtonClick;
    [PublicAPI] public event EventHandler ExtraButtonClick;
   
    public InfoLineControl()
    {
      D.Func();
      InitializeComponent();
    }
    
    private void OnMainButtonClick(object sender, RoutedEventArgs e)
    {
      D.Func();
      MainButtonClick?.Invoke(sender, e);
    }
    
    private void OnExtraButtonClick(object sender, RoutedEventArgs e)
    {
      D.Func();
      ExtraButtonClick?.Invoke(sender, e);
    }
  }
}
