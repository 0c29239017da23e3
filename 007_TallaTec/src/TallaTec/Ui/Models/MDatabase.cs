/*
 * Turns a DatabaseModel into flat display values for one database entry. The constructor copies
 * name, size and load state, then formats the cloud columns. It then derives the last-sync and
 * summary texts, and the OK flags tell the view which texts describe a good state.
 */
using TallaTec.Clouds;
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Support;
using System;

namespace TallaTec.Ui.Models {
	public class MDatabase {
		public string Name { get; private set; }
		public string DisplayName => GetDisplayName(Name);
		public long Size { get; private set; }

		public string CloudName { get; private set; }
		public string CloudLogo { get; private set; }
		public string CloudState { get; private set; }
		public bool CloudStateOK { get; set; }

		public string LastSync { get; private set; }
		public bool LastSyncOK { get; set; }

		public bool IsLoaded { get; private set; }

		/// <summary>
		/// The main database is the one with an empty name; GetDisplayName gives null or empty
		/// names a localized name.
		/// </summary>
		public bool IsMainDatabase => Name == "";

		public bool DatabaseStateOK => IsLoaded;

		public string DatabaseState {
			get {
				if ( !DatabaseStateOK ) {
					return StringModel.GetString( "not_loaded_text" );
				}
				else {
					// A loaded database shows its file name followed by its readable size in
					// parentheses.
					return DatabaseUtils.GetDatabaseFileName( Name ) + " (" + MiscUtils.GetReadableFileSize( Size, 0 ) + ")";
				}
			}
		}

		public string Group {
			get {
				return IsMainDatabase
					? StringModel.GetString( "main_database_group" )
					: StringModel.GetString( "extra_databases_group" );
			}
		}

		public bool IsCurrentDatabase { get; set; }

		public string SummaryState { get; private set; }
		public bool SummaryStateOK { get; set; }

		public bool HasSyncError { get; private set; }

		public MDatabase() {
		}

		public MDatabase( DatabaseModel databaseModel ) {
			Name = databaseModel.Name;
			Size = databaseModel.Size;
			IsLoaded = databaseModel.IsLoaded;

			var cloud = databaseModel.Cloud;
			// A database without a cloud shows "-" as its cloud name.
			CloudName = CloudFactory.IsNoneCloud( cloud.Name ) ? "-" : cloud.Title;
			CloudLogo = CloudFactory.GetCloudLogo( cloud.Name );
			CloudState = cloud.StateText;
			CloudStateOK = cloud.CanSync;

			SetLastSync( databaseModel );
			SetSummaryState( databaseModel );

			HasSyncError = databaseModel.HasSyncError;
		}

		/// <summary>
		/// Checks in order and the first match wins: not loaded, a nonzero last sync error, then
		/// sync not possible. Only when none applies does the summary show the cloud name and count
		/// as OK.
		/// </summary>
		private void SetSummaryState( DatabaseModel databaseModel ) {
			SummaryStateOK = false;
			if ( !databaseModel.IsLoaded ) {
				SummaryState = StringModel.GetString( "not_loaded_text" );
			}
			else if ( databaseModel.LastSyncError != 0 ) {
				SummaryState = databaseModel.SyncErrorText;
			}
			else if ( !databaseModel.CanSync ) {
				SummaryState = databaseModel.Cloud.StateText;
			}
			else {
				SummaryState = CloudName;
				SummaryStateOK = true;
			}
		}

		private void SetLastSync( DatabaseModel databaseModel ) {
			LastSyncOK = true;
			if ( databaseModel.IsSyncing ) {
				LastSync = StringModel.GetString( "synchronizing_message" );
			}
			else if ( databaseModel.LastSyncTime != new DateTime() ) {
				string text;
				if ( databaseModel.LastSyncError == 0 ) {
					text = StringModel.GetString( "last_sync_completed_text" );
				}
				else {
					text = StringModel.GetString( "last_sync_failed_text" );
					LastSyncOK = false;
				}

				LastSync = $"{text} {databaseModel.LastSyncTime:g}";
			}
			else {
				LastSync = "";
			}
		}

		public static string GetDisplayName( string name ) {
			return string.IsNullOrEmpty( name )
				? StringModel.GetString( "main_database_name" )
				: name;
		}
	}
}
