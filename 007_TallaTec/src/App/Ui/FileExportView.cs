using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Win32;

namespace App.Ui
{
    public sealed class FileExportView : UserControl, IComponentConnector
    {
        private bool contentLoaded;

        public FileExportView()
        {
            InitializeComponent();
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            AttachmentModel attachment = DataContext as AttachmentModel;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = attachment.Name;
            bool? flag = saveFileDialog.ShowDialog();
            if (flag.GetValueOrDefault() == true && flag.HasValue)
            {
                try
                {
                    FileStream fileStream = File.Create(saveFileDialog.FileName);
                    try
                    {
                        byte[] data = attachment.Data;
                        ((Stream)fileStream).Write(data, 0, data.Length);
                    }
                    finally
                    {
                        if (fileStream != null)
                        {
                            ((IDisposable)fileStream).Dispose();
                        }
                    }

                    if (MessageBoxHelper.ajy(string.Format(StringTable.ano(-30524294), (object)Localizer.btb(StringTable.ano(-30454545)), (object)saveFileDialog.FileName), StringTable.ano(-30529754), Localizer.btb(StringTable.ano(-30523993)), Localizer.btb(StringTable.ano(-30523976)), MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        Process.Start(Path.GetDirectoryName(saveFileDialog.FileName));
                    }
                }
                catch (Exception ex)
                {
                    Log.atx(ex);
                    MessageBox.Show(ex.Message, Localizer.btb(StringTable.ano(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.ano(-30454586), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                ((Button)target).Click += OnSaveClick;
            }
            else
            {
                contentLoaded = true;
            }
        }
    }
}
