using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Support;
using TallaTec.Ui.Dialogs;

namespace TallaTec.Models
{
    public static class ExportUtils
    {
        /// <summary>
        /// Asks for the format and the file, then exports the cards (null: the whole current database) in a
        /// database task; the main window shows how it ended. name goes into the proposed file name.
        /// </summary>
        public static void ExportCards(Window owner, IEnumerable<XCard> cards, string name)
        {
            D.Func(name);
            var dialog = new ExportAsDialog {Owner = owner};
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var saveDialog = new SaveFileDialog
            {
                FileName = DatabaseUtils.GetFileNameWithDate($"{MiscUtils.GetAppName()}_{name}{dialog.Ext}"),
                DefaultExt = dialog.Ext,
                Filter = $"{dialog.Ext.Substring(1).ToUpperInvariant()}|*{dialog.Ext}"
            };
            if (saveDialog.ShowDialog(owner) == true)
            {
                DataSourceFactory.GetCurrentSource().DatabaseModel.ExportCards(saveDialog.FileName, dialog.Ext, cards);
            }
        }
    }
}
