/*
 * Changes a database password in two dialog steps: the user re-enters the current password, and
 * only if it matches is the new-password dialog shown. The && short-circuits, so ChangePassword
 * never runs when the first step is dismissed or fails.
 */
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Dialogs;
using System.Windows;
using WPFCustomMessageBox;

namespace TallaTec.Ui
{
	public class ChangePasswordUtils
	{
		public static bool ChangeDatabasePassword(Window window, DatabaseModel databaseModel)
		{
			D.Func();

			return EnterCurrentPassword( window, databaseModel ) && ChangePassword( window, databaseModel );
		}


		static bool EnterCurrentPassword(Window window, DatabaseModel databaseModel)
		{
			D.Func();

			var dialog = new EnterPasswordDialog()
			{
				Owner = window,
				Prompt = StringModel.GetString( "enter_current_password_prompt" ),
				DatabaseModel = databaseModel,
				Title = databaseModel.DisplayName,
			};

			// ShowDialog returns bool?, so comparing with true treats both false and null as a
			// cancel.
			if ( dialog.ShowDialog() == true )
			{
				// A mismatch shows one warning and returns false, with no second attempt.
				if ( dialog.Password == databaseModel.Password )
				{
					return true;
				}
				else
				{
					CustomMessageBox.Show( window, StringModel.GetString( "wrong_password_error" ),
						databaseModel.DisplayName, MessageBoxButton.OK, MessageBoxImage.Warning );
				}
			}

			return false;
		}


		static bool ChangePassword(Window window, DatabaseModel databaseModel)
		{
			D.Func();

			var dialog = new SetPasswordDialog()
			{
				Owner = window,
				Title = databaseModel.DisplayName,
			};
			if ( dialog.ShowDialog() == true )
			{
				// The model changes only after the dialog is confirmed, and true tells the caller
				// the change happened.
				databaseModel.ChangePassword( dialog.Password );

				CustomMessageBox.Show( window,
					$"{StringModel.GetString( "password_changed_message" )}\n\n{StringModel.GetString( "change_password_on_all_devices_message" )}",
					databaseModel.DisplayName, MessageBoxButton.OK, MessageBoxImage.Asterisk );

				return true;
			}

			return false;
		}
	}
}
