/*
 * Walks the user through fixing a database's cloud sync state with a chain of message boxes and
 * dialogs. ResolveError picks one path by priority: a database that was never authenticated, then
 * a pending cloud switch, then the last sync error. Each path reads the button result and, where
 * the user agrees, ends in ConfigureCloud, a retried sync or a copy of the error text, while
 * Cancel takes no action. All methods are static and work only on the window and database model
 * passed in.
 */
using System;
using System.Windows;
using JetBrains.Annotations;
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Dialogs;
using WPFCustomMessageBox;

namespace TallaTec.Ui
{
  public class ResolveErrorUtils
  {
    /// <summary>
    /// Longest error text shown in the details box before it is cut and given an ellipsis.
    /// </summary>
    private const int INFO_MAX_LEN = 256;
    
    public static void ResolveError(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      // Checked first, so a never-authenticated database is handled before any switch or sync
      // error.
      if (!databaseModel.Cloud.WasAuthenticated)
      {
        ResolveNotAuthentciated(window, databaseModel);
        return;
      }

      if (databaseModel.Cloud.ShouldSwitch)
      {
        ResolveSwitch(window, databaseModel);
        return;
      }

      // SyncError.None and any value not listed here leave without showing anything.
      switch (databaseModel.LastSyncError)
      {
        case SyncError.None:
          break;
        case SyncError.Authentication:
          ResolveAuthenticationError(window, databaseModel);
          break;
        case SyncError.PasswordMismatch:
          ResolvePasswordsMismatchError(window, databaseModel);
          break;
        case SyncError.Unknown:
          ResolveUnknownError(window, databaseModel);
          break;
      }
    }

    private static void ResolveSwitch(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      A.Track("gdrive_switch_warning");
      var result = CustomMessageBox.ShowYesNoCancel(window, databaseModel.Cloud.SwitchMessage,
        StringModel.GetString("warning_title"),
        StringModel.GetString("switch_button"),
        StringModel.GetString("ignore_button"),
        StringModel.GetString("later_button"),
        MessageBoxImage.Warning);

      // Yes performs the switch, No ignores it, and Cancel, labelled later, takes no action.
      if (result == MessageBoxResult.Yes)
      {
        MakeSwitch(window, databaseModel);
      }
      else if (result == MessageBoxResult.No)
      {
        databaseModel.Cloud.IgnoreSwitch();
      }
    }

    private static void MakeSwitch(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      A.Track("gdrive_switch_done");
      databaseModel.Cloud.Reset();
      ConfigureCloud(window, databaseModel);
    }
    
    private static void ResolveNotAuthentciated(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      var result = CustomMessageBox.ShowOKCancel(window,
        StringModel.GetString("not_synchronizing_warning"),
        databaseModel.DisplayName, 
        StringModel.GetString("ok_button"),
        StringModel.GetString("cancel_button"),
        MessageBoxImage.Warning);

      if (result == MessageBoxResult.OK)
      {
        ConfigureCloud(window, databaseModel);
      }
    }

    private static void ResolveAuthenticationError(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      var result = CustomMessageBox.ShowYesNoCancel(window,
        StringModel.GetString("authentication_error_message"),
        databaseModel.DisplayName, 
        StringModel.GetString("resolve_button"),
        StringModel.GetString("more_info_button"),
        StringModel.GetString("cancel_button"),
        MessageBoxImage.Warning);

      if (result == MessageBoxResult.Yes)
      {
        ConfigureCloud(window, databaseModel);
      }
      else if (result == MessageBoxResult.No)
      {
        ShowMoreInfo(window, databaseModel);
      }
    }
    
    private static void ResolvePasswordsMismatchError(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      var dialog = new PasswordsMismatchDialog
      {
        DatabaseModel = databaseModel, 
        Owner = window
      };
      
      dialog.ShowDialog();
    }
    
    private static void ResolveUnknownError(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      // The extra button, labelled more info, comes back as OK, so OK here means details rather
      // than confirmation.
      var result = CustomMessageBox.ShowYesNoExtraCancel(window, 
        StringModel.GetString("sync_error_query"), 
        databaseModel.DisplayName, 
        StringModel.GetString("try_again_button"), 
        StringModel.GetString("repair_button"), 
        StringModel.GetString("more_info_button"), 
        StringModel.GetString("cancel_button"), 
        MessageBoxImage.Question);

      if (result == MessageBoxResult.Yes)
      {
        TryAgain(window, databaseModel);
      }
      else if (result == MessageBoxResult.No)
      {
        RepairSyncError(window, databaseModel);
      }
      else if (result == MessageBoxResult.OK)
      {
        ShowMoreInfo(window, databaseModel);
      }
    }
    
    private static void TryAgain(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      // A sync starts only when ConnectivityUtils reports a connection; otherwise the user sees a
      // warning and nothing else happens.
      if (CheckConnection(window))
      {
        databaseModel.SyncDatabase();  
      }
    }

    private static bool CheckConnection(Window window)
    {
      D.Func();
      
      if (!ConnectivityUtils.IsConnected())
      {
        CustomMessageBox.Show(window, 
          StringModel.GetString("no_connection_error"),
          StringModel.GetString("error_title"), 
          MessageBoxButton.OK,
          MessageBoxImage.Warning);
        return false;
      }
      return true;
    }

    private static void RepairSyncError(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      // The cloud is set to "none" before the question is asked, so it stays that way even if the
      // user cancels.
      databaseModel.SetCloud("none");
      var result = CustomMessageBox.ShowOKCancel(window, 
        StringModel.GetString("reconfigure_cloud_sync_message"), 
        databaseModel.DisplayName,
        StringModel.GetString("ok_button"), 
        StringModel.GetString("cancel_button"), 
        MessageBoxImage.Exclamation);
      if (result == MessageBoxResult.OK)
      {
        ConfigureCloud(window, databaseModel);
      }
    }

    private static void ShowMoreInfo(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      var info = databaseModel.LastSyncErrorInfo;
      // Only the displayed copy is shortened: 300 characters become the first 256 plus "...", 259
      // in all. A null text passes through unchanged.
      if (info != null && info.Length > INFO_MAX_LEN)
      {
        info = info.Substring(0, INFO_MAX_LEN) + "...";
      }

      var result = CustomMessageBox.ShowOKCancel(window,
        info,
        StringModel.GetString("error_title"), 
        StringModel.GetString("copy_text_button"),
        StringModel.GetString("cancel_button"),
        MessageBoxImage.Warning);

      if (result == MessageBoxResult.OK)
      {
        // Copies the full error text, not the shortened one shown.
        ClipboardModel.Instance.CopyToClipboard(databaseModel.LastSyncErrorInfo, false);
      }
    }

    private static void ConfigureCloud(Window window, DatabaseModel databaseModel)
    {
      D.Func();
      
      // When the caller is already a ConfigureCloudDialog, authentication runs in place instead of
      // stacking a second dialog: it authenticates a never-authenticated cloud, reauthenticates
      // when allowed, and otherwise does nothing.
      if (window is ConfigureCloudDialog)
      {
        if (!databaseModel.Cloud.WasAuthenticated)
        {
          databaseModel.Cloud.Authenticate(window);
        }
        else if (databaseModel.Cloud.CanReauthenticate)
        {
          databaseModel.Cloud.Reauthenticate(window);
        }
      }
      else
      {
        // From any other window, a modal ConfigureCloudDialog owned by the caller handles setup.
        var dlg = new ConfigureCloudDialog(databaseModel, false) { Owner = window };
        dlg.ShowDialog();
      }
    }
  }
}
