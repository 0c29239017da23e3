/*
 * Holds the two queued operations that copy a database file. A backup copies from the model's Path
 * to the given path, and a restore copies in the opposite direction. Each reports started, then
 * either completed or failed, to the model found by name.
 */
using System;
using TallaTec.Support;

namespace TallaTec.Database
{
	public static class BackupRestoreTasks
	{
		public class BackupTask : DatabaseTask
		{
			private string _path;

			public BackupTask(string databaseName, string path) : base(databaseName)
			{
				D.Func(path);
				_path = path;
				What = 6;
			}

			public override void Run()
			{
				D.Func();
				var model = GetDatabaseModel();
				// When no model is found, the task ends without raising any event, not even
				// started.
				if (model == null)
				{
					return;
				}

				model.OnBackupDatabaseStarted(_path);

				if (FileUtils.CopyFile(model.Path, _path))
				{
					model.OnBackupDatabaseCompleted(_path);
				}
				else
				{
					model.OnBackupDatabaseFailed(GetFileCopyErrorMessage(model.Path, _path));
				}
			}
		}

		public class RestoreTask : DatabaseTask
		{
			private string _path;

			public RestoreTask(string databaseName, string path) : base(databaseName)
			{
				D.Func(path);
				_path = path;
				What = 5;
			}

			public override void Run()
			{
				D.Func();
				var model = GetDatabaseModel();
				if (model == null)
				{
					return;
				}

				model.OnRestoreDatabaseStarted(_path);

				if (FileUtils.CopyFile(_path, model.Path))
				{
					model.OnRestoreDatabaseCompleted(_path);
				}
				else
				{
					model.OnRestoreDatabaseFailed(GetFileCopyErrorMessage(_path, model.Path));
				}
			}
		}

		/// <summary>
		/// For example, src "x.db" and dst "y.db" give "Failed to copy file from 'x.db' to 'y.db'".
		/// </summary>
		private static string GetFileCopyErrorMessage(string src, string dst)
		{
			return $"Failed to copy file from '{src}' to '{dst}'";
		}
	}
}
