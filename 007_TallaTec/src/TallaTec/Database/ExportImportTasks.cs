/*
 * Background tasks that export a database to a file or merge an imported database into it,
 * reporting progress through the database model's started, completed and failed callbacks. Export
 * picks the cards at construction: the given cards, or all cards of the database for text and CSV.
 * It then writes XML, plain text or CSV in Run. Import merges, and only when the merge reports a
 * change does it save and, if allowed, sync before releasing the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Support;
using TallaTec.Ui.Models;

namespace TallaTec.Database
{
	public static class ExportImportTasks
	{
		public class ExportTask : DatabaseTask
		{
			private readonly string _fileName;
			private readonly string _ext;

			private readonly List<XCard> _cards;
			private readonly List<XLabel> _labels;

			public ExportTask(DatabaseModel databaseModel, string fileName, string ext, IEnumerable<XCard> cards) :
				base(databaseModel.Name)
			{
				D.Func(databaseModel.Name);

				_fileName = fileName;
				_ext = ext;

				// Cards stay null only for an XML export without a given selection, which Run
				// treats as a whole-database export. Labels are copied now, so later label changes
				// do not affect the export.
				if (cards != null)
				{
					_cards = new List<XCard>(cards);
				}
				else if (ext != ".xml")
				{
					var label = MLabelFactory.CreateLabel(databaseModel.Model, -1);
					_cards = new XCardList(databaseModel.Model, label);
				}

				_labels = new List<XLabel>(databaseModel.Model.Labels);
				What = 8;
			}

			public override void Run()
			{
				D.Func();

				var databaseModel = GetDatabaseModel();
				if (databaseModel == null) return;

				try
				{
					databaseModel.OnExportDatabaseStarted(_fileName);

					// Every other extension opens the output file with File.Create first. An
					// unknown extension throws after that file exists, and the catch reports the
					// failure.
					if (_ext == ".xml")
					{
						if (_cards != null)
							ExportCardsAsXml();
						else
							ExportDatabaseAsXml(databaseModel);
					}
					else
					{
						using (var stream = File.Create(_fileName))
						using (var writer = new StreamWriter(stream, Encoding.UTF8))
						{
							if (_ext == ".txt")
								ExportCardsAsTxt(writer);
							else if (_ext == ".csv")
								ExportCardsAsCsv(writer);
							else
								throw new Exception("Unknown export format");
						}
					}

					databaseModel.OnExportDatabaseCompleted(_fileName);
				}
				catch (Exception error)
				{
					D.Error(error);
					databaseModel.OnExportDatabaseFailed(error.Message);
				}
			}

			/// <summary>
			/// Gathers the distinct label ids used by the exported cards and adds only those
			/// labels, so the XML carries no unused labels. An id without a matching label in the
			/// snapshot is skipped.
			/// </summary>
			private void ExportCardsAsXml()
			{
				D.Func();

				var database = new XDatabase();
				var labels = new List<int>();
				foreach (var card in _cards)
				{
					database.AddItem(card);

					foreach (var labelId in card.LabelIds)
					{
						if (!labels.Contains(labelId))
							labels.Add(labelId);
					}
				}

				foreach (var labelId in labels)
				{
					var label = _labels.Find(l => l.Id == labelId);

					if (label != null)
						database.AddItem(label);
				}

				database.Export(_fileName);
			}

			private void ExportDatabaseAsXml(DatabaseModel databaseModel)
			{
				D.Func();

				// GetDatabase is paired with ReleaseDatabase in finally, so the database is
				// released even if Export throws. false is passed because nothing was changed.
				var database = databaseModel.GetDatabase();
				try
				{
					database.Export(_fileName);
				}
				finally
				{
					databaseModel.ReleaseDatabase(false);
				}
			}

			private void ExportCardsAsTxt(StreamWriter writer)
			{
				D.Func();

				foreach (var card in _cards)
				{
					writer.WriteLine("--------------------------------");
					writer.WriteLine(card.Title);
					writer.WriteLine("--------------------------------");

					foreach (var field in card.Fields)
					{
						// A template card lists every field name with no value. Other cards list
						// only fields that have a value.
						if (card.IsTemplate)
						{
							writer.WriteLine("{0}:", field.Name);
						}
						else if (field.HasValue)
						{
							writer.WriteLine("{0}: {1}", field.Name, field.Value);
						}
					}
					
					if (card.HasNotes)
					{
						writer.WriteLine("NOTES");
						// Notes are written without a line ending, then WriteLine closes the line
						// so multi-line notes end cleanly.
						writer.Write(card.Notes);
						writer.WriteLine();
					}

					writer.WriteLine();
				}
			}

			private void ExportCardsAsCsv(StreamWriter writer)
			{
				D.Func();

				writer.Write("\"Title\",\"Login\",\"Password\",\"URL\",\"Notes\",\"OTP\"");
				writer.WriteLine();

				foreach (var card in _cards)
				{
					// Rows are written only for non-template cards of type "card" that have a
					// password. Others are dropped without a row.
					if (card.Type != "card" || card.IsTemplate) continue;

					var password = card.Password;
					if (password == null) continue;

					WriteCsvField(writer, card.Title);
					WriteCsvField(writer, card.Login);
					WriteCsvField(writer, password);
					WriteCsvField(writer, card.Website);
					WriteCsvField(writer, card.Notes);
					// The last column is written without a trailing comma so each row has exactly
					// six fields.
					WriteCsvField(writer, card.OneTimePassword, false);

					writer.WriteLine();
				}
			}

			/// <summary>
			/// Always quotes the value and doubles embedded quotes. For example, He said "hi"
			/// becomes "He said ""hi""". Null or empty becomes "".
			/// </summary>
			private void WriteCsvField(StreamWriter writer, string text, bool withComma = true)
			{
				if (String.IsNullOrEmpty(text))
					writer.Write("\"\"");
				else
					writer.Write("\"" + text.Replace("\"", "\"\"") + "\"");

				if (withComma) writer.Write(',');
			}
		}

		public class ImportTask : DatabaseTask
		{
			private readonly XDatabase _database;

			public ImportTask(string databaseName, XDatabase database) : base(databaseName)
			{
				D.Func(databaseName);
				_database = database;
				What = 7;
			}

			public override void Run()
			{
				D.Func();

				var databaseModel = GetDatabaseModel();
				if (databaseModel == null) return;

				try
				{
					databaseModel.OnImportDatabaseStarted();

					var database = databaseModel.GetDatabase();
					var saved = false;

					try
					{
						// Merge reports whether anything changed. Save and sync run only then, and
						// the same flag tells ReleaseDatabase whether the database was modified.
						saved = database.Merge(_database);

						if (saved)
						{
							databaseModel.SaveDatabase();

							if (databaseModel.CanSync)
							{
								databaseModel.SyncDatabase();
							}
						}
					}
					finally
					{
						databaseModel.ReleaseDatabase(saved);
					}

					databaseModel.OnImportDatabaseCompleted();
				}
				catch (Exception error)
				{
					D.Error(error);
					databaseModel.OnImportDatabaseFailed(error.Message);
				}
			}
		}
	}
}
