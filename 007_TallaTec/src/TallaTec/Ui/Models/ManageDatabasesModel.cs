/*
 * Keeps a singleton UI-side snapshot of the databases known to DatabaseManager. The snapshot is
 * rebuilt whenever the manager reports a change to the database list or to the current database.
 * Each rebuild wraps every manager model in an MDatabase and flags the one whose name matches the
 * current database. It then raises DataUpdated through NotifyUtils.Sync, so listeners read a list
 * that is already complete.
 */
using System;
using System.Collections.Generic;
using TallaTec.Database;
using TallaTec.Support;

namespace TallaTec.Ui.Models
{
	public class ManageDatabasesModel
	{
		public static ManageDatabasesModel Instance => LAZY.Value;


		public event Action DataUpdated;

		public List<MDatabase> Databases { get; private set; }

		public string CurrentDatabaseName { get; private set; }

		/// <summary>
		/// Relies on the list holding at least one entry; with no databases the indexer throws.
		/// </summary>
		public MDatabase MainDatabase => Databases[0];

		/// <summary>
		/// Yields every entry after the first, so three databases give indices 1 and 2; an empty
		/// list makes the count -1 and GetRange throws.
		/// </summary>
		public List<MDatabase> ExtraDatabases => Databases.GetRange(1, Databases.Count - 1);

		public MDatabase CurrentDatabase
		{
			get
			{
				var result = Databases.Find(database => database.Name == CurrentDatabaseName);
				// If no entry has the current name, the first database stands in as current.
				return result ?? MainDatabase;
			}
		}


		private ManageDatabasesModel()
		{
			D.Func();
			UpdateDatabases();
			DatabaseManager.Instance.DataUpdated += OnDatabasesUpdated;
			DatabaseManager.Instance.CurrentDatabaseUpdated += OnCurrentDatabaseUpdated;
		}


		private void OnCurrentDatabaseUpdated()
		{
			D.Func();
			UpdateDatabases();
		}


		private void OnDatabasesUpdated()
		{
			D.Func();
			UpdateDatabases();
		}


		private void UpdateDatabases()
		{
			D.Func();
			// A new list is assigned rather than cleared, so a list returned earlier by Databases
			// keeps the old snapshot.
			Databases = new List<MDatabase>();
			CurrentDatabaseName = DatabaseManager.CurrentDatabaseModel.Name;
			foreach (var model in DatabaseManager.Instance.DatabaseModels)
			{
				var database = new MDatabase(model) {IsCurrentDatabase = model.Name == CurrentDatabaseName};
				Databases.Add(database);
			}

			NotifyUtils.Sync(DataUpdated);
		}


		public static bool DatabaseAlreadyExists(string databaseName)
		{
			return DatabaseManager.Instance.GetDatabaseModel(databaseName) != null;
		}


		public static bool ValidateDatabaseName(string databaseName)
		{
			return DatabaseUtils.ValidateFileNameSuffix(databaseName);
		}


		private static readonly Lazy<ManageDatabasesModel> LAZY = new Lazy<ManageDatabasesModel>(() => new ManageDatabasesModel());
	}
}
