/*
 * Copies a database file to or from a backup path and reports each stage through events.
 * BackupDatabase and RestoreDatabase wrap the model's Name and the target file in a
 * BackupRestoreTasks task. That task, run either by DatabaseService or inline, calls back into the
 * model's On* methods. Those methods raise the model's events through NotifyUtils.Async. The
 * nested Proxy subscribes to the same six events on a DatabaseModel and re-raises them on its own
 * events through NotifyUtils.Sync, with the same string argument.
 */
using System;
using TallaTec.Support;

namespace TallaTec.Database
{
	public class BackupRestoreModel : LocalModel
	{
		/// <summary>
		/// Relays events from whichever DatabaseModel it observes; ObserveModel and UnobserveModel
		/// must attach and detach the same six handlers so that a model no longer observed stops
		/// feeding this proxy.
		/// </summary>
		public class Proxy : LocalModel.Proxy
		{
			public event Action<string> BackupDatabaseStarted;
			public event Action<string> BackupDatabaseCompleted;
			public event Action<string> BackupDatabaseFailed;

			public event Action<string> RestoreDatabaseStarted;
			public event Action<string> RestoreDatabaseCompleted;
			public event Action<string> RestoreDatabaseFailed;

			/// <summary>
			/// Calls the base first, then subscribes one private handler per event; each handler
			/// forwards only its own event, so started, completed and failed never cross between
			/// backup and restore.
			/// </summary>
			protected override void ObserveModel(DatabaseModel databaseModel)
			{
				base.ObserveModel(databaseModel);

				databaseModel.RestoreDatabaseStarted += OnRestoreDatabaseStarted;
				databaseModel.RestoreDatabaseCompleted += OnRestoreDatabaseCompleted;
				databaseModel.RestoreDatabaseFailed += OnRestoreDatabaseFailed;

				databaseModel.BackupDatabaseStarted += OnBackupDatabaseStarted;
				databaseModel.BackupDatabaseCompleted += OnBackupDatabaseCompleted;
				databaseModel.BackupDatabaseFailed += OnBackupDatabaseFailed;
			}

			/// <summary>
			/// Removes exactly the handlers added in ObserveModel; a handler left attached would
			/// keep relaying events from the old model.
			/// </summary>
			protected override void UnobserveModel(DatabaseModel databaseModel)
			{
				base.UnobserveModel(databaseModel);

				databaseModel.RestoreDatabaseStarted -= OnRestoreDatabaseStarted;
				databaseModel.RestoreDatabaseCompleted -= OnRestoreDatabaseCompleted;
				databaseModel.RestoreDatabaseFailed -= OnRestoreDatabaseFailed;

				databaseModel.BackupDatabaseStarted -= OnBackupDatabaseStarted;
				databaseModel.BackupDatabaseCompleted -= OnBackupDatabaseCompleted;
				databaseModel.BackupDatabaseFailed -= OnBackupDatabaseFailed;
			}

			/// <summary>
			/// Although the parameter is named path, the failed events carry the error message
			/// built by the task, such as "Failed to copy file from 'a' to 'b'", not a file path.
			/// </summary>
			private void OnBackupDatabaseFailed(string path)
			{
				NotifyUtils.Sync(BackupDatabaseFailed, path);
			}

			private void OnBackupDatabaseCompleted(string path)
			{
				NotifyUtils.Sync(BackupDatabaseCompleted, path);
			}

			private void OnBackupDatabaseStarted(string path)
			{
				NotifyUtils.Sync(BackupDatabaseStarted, path);
			}

			private void OnRestoreDatabaseFailed(string path)
			{
				NotifyUtils.Sync(RestoreDatabaseFailed, path);
			}

			private void OnRestoreDatabaseCompleted(string path)
			{
				NotifyUtils.Sync(RestoreDatabaseCompleted, path);
			}

			private void OnRestoreDatabaseStarted(string path)
			{
				NotifyUtils.Sync(RestoreDatabaseStarted, path);
			}
		}

		public event Action<string> BackupDatabaseStarted;
		public event Action<string> BackupDatabaseCompleted;
		public event Action<string> BackupDatabaseFailed;

		public event Action<string> RestoreDatabaseStarted;
		public event Action<string> RestoreDatabaseCompleted;
		public event Action<string> RestoreDatabaseFailed;

		protected BackupRestoreModel(string fileName) : base(fileName)
		{
		}

		/// <summary>
		/// Backup always goes through DatabaseService's queue, so this returns before the copy runs
		/// and results arrive only through the events.
		/// </summary>
		public void BackupDatabase(string fileName)
		{
			D.Func(fileName);
			DatabaseService.Instance.PostTask(new BackupRestoreTasks.BackupTask(Name, fileName));
		}

		/// <summary>
		/// With async false the restore task runs on the calling thread. The copy and the started,
		/// completed or failed callbacks have all been issued before this method returns. With
		/// async true, only the posting has happened.
		/// </summary>
		public void RestoreDatabase(string fileName, bool async)
		{
			D.Func(fileName);
			var task = new BackupRestoreTasks.RestoreTask(Name, fileName);
			if (async)
			{
				DatabaseService.Instance.PostTask(task);
			}
			else
			{
				task.Run();
			}
		}


		public void OnBackupDatabaseStarted(string path)
		{
			D.Func();
			NotifyUtils.Async(BackupDatabaseStarted, path);
		}

		public void OnBackupDatabaseCompleted(string path)
		{
			D.Func();
			NotifyUtils.Async(BackupDatabaseCompleted, path);
		}	

		public void OnBackupDatabaseFailed(string error)
		{
			D.Func();
			NotifyUtils.Async(BackupDatabaseFailed, error);
		}

		public void OnRestoreDatabaseStarted(string path)
		{
			D.Func();
			NotifyUtils.Async(RestoreDatabaseStarted, path);
		}

		/// <summary>
		/// Restore has just overwritten the file at Path, so the database is unloaded before
		/// listeners hear of completion; otherwise they could keep working with data loaded from
		/// the file as it was before the copy.
		/// </summary>
		public void OnRestoreDatabaseCompleted(string path)
		{
			D.Func();
			UnloadDatabase();
			NotifyUtils.Async(RestoreDatabaseCompleted, path);
		}

		public void OnRestoreDatabaseFailed(string error)
		{
			D.Func();
			NotifyUtils.Async(RestoreDatabaseFailed, error);
		}
	}
}
