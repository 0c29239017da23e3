/*
 * Exports cards to an XML, plain-text or CSV file, and imports a parsed database by merging it
 * into the live one; each operation is a task posted to DatabaseService. Export inputs are copied
 * into the task when it is built, so later changes to the caller's collection or to the label list
 * do not affect the file. Each task raises Started, then either Completed or Failed. Run catches
 * every exception and passes only its message to Failed subscribers. Import saves the merged
 * database and asks SyncModel to sync when the cloud allows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Linq;
using TallaTec.Support;

namespace TallaTec.Models
{
    public class ExportImportModel
    {
        public static ExportImportModel Instance => lazy.Value;
        
        public event Action<string> ExportDatabaseStarted;
        public event Action<string> ExportDatabaseCompleted;
        public event Action<string> ExportDatabaseFailed;
        public event Action ImportDatabaseStarted;
        public event Action ImportDatabaseCompleted;
        public event Action<string> ImportDatabaseFailed;

        private ExportImportModel()
        {
            D.Func();
        }

        /// <summary>
        /// A null cards selects a whole-database export. For ".xml" that is the full XDatabase; for
        /// other formats it is a card list built in the ExportTask constructor. ext must include
        /// the dot and match exactly, such as ".csv", and matching is case-sensitive.
        /// </summary>
        public void ExportCards(string fileName, string ext, IEnumerable<XCard> cards)
        {
            D.Func(fileName, ext);
            DatabaseService.Instance.PostTask(new ExportTask(fileName, ext, cards));
        }

        public void ImportDatabase(XDatabase database)
        {
            D.Func();
            DatabaseService.Instance.PostTask(new ImportTask(database));
        }

        private class ExportTask : DatabaseService.Task
        {
            private string _fileName;
            private string _ext;
            private List<XCard> _cards;
            private List<XLabel> _labels;
            
            public override int What => 8;

            /// <summary>
            /// Labels are copied here as well, because ExportAsXml needs them to resolve label ids.
            /// </summary>
            public ExportTask(string fileName, string ext, IEnumerable<XCard> cards)
            {
                _fileName = fileName;
                _ext = ext;
                if (cards != null)
                {
                    _cards = new List<XCard>(cards);
                }
                else if (ext != ".xml")
                {
                    // For text and CSV, a null selection is replaced by an XCardList built from
                    // the label MLabelFactory returns for -1 and an empty string. For XML, _cards
                    // stays null, so ExportAsXml exports the whole database.
                    MLabel label = MLabelFactory.CreateLabel(-1);
                    _cards = new XCardList(label, "", (XCardList) null);
                }
                _labels = new List<XLabel>(Model.Instance.Labels);
            }

            public override void Run()
            {
                D.Func();
                try
                {
                    Instance.OnExportDatabaseStarted(_fileName);
                    // XML is written by XDatabase.Export straight to the path, so only text and
                    // CSV use this UTF-8 StreamWriter. The using blocks close the file before
                    // Completed is raised.
                    if (_ext == ".xml")
                    {
                        ExportAsXml();
                    } 
                    else
                    {
                        using (FileStream fileStream = File.Create(_fileName))
                        {
                            using (var writer = new StreamWriter(fileStream, Encoding.UTF8))
                            {
                                if (_ext == ".txt")
                                {
                                    ExportAsTxt(writer);
                                }
                                else if (_ext == ".csv")
                                {
                                    ExportAsCsv(writer);
                                }
                                else
                                {
                                    // Thrown inside the writer, so it is reported through
                                    // ExportDatabaseFailed like any I/O error.
                                    throw new Exception("Unknown export format");
                                }
                            }
                        }
                    }
                    Instance.OnExportDatabaseCompleted(_fileName);
                }
                catch (Exception ex)
                {
                    D.Error(ex);
                    Instance.OnExportDatabaseFailed(ex.Message);
                }
            }

            private void ExportAsXml()
            {
                D.Func();
                // With a selection, builds a new XDatabase holding those cards plus each label
                // they reference, added once. Example: cards with label ids {1,2} and {2,3} add
                // labels 1, 2 and 3; an id with no matching label in the copied list is skipped.
                if (_cards != null)
                {
                    XDatabase database = new XDatabase();
                    var labelIds = new List<int>();
                    foreach (XCard card in _cards)
                    {
                        database.AddItem(card);
                        foreach (int labelId in card.LabelIds)
                        {
                            if (!labelIds.Contains(labelId))
                            {
                                labelIds.Add(labelId);
                            }
                        }
                    }
                    foreach (var labelId in labelIds)
                    {
                        XLabel label = _labels.Find(l => l.Id == labelId);
                        if (label != null) database.AddItem(label);
                    }
                    database.Export(_fileName);
                    return;
                }
                // Without a selection the live database is exported. ReleaseDatabase(false) in
                // finally returns it whether or not Export throws; false is what the other callers
                // pass when no merge happened.
                XDatabase xDatabase = DatabaseModel.Instance.GetDatabase();
                try
                {
                    xDatabase.Export(_fileName);
                    return;
                }
                finally
                {
                    DatabaseModel.Instance.ReleaseDatabase(false);
                }
            }

            /// <summary>
            /// Each card is written as its title between dashed rules, then its fields, then
            /// optional notes and a blank line. Template cards list every field name with an empty
            /// value. Other cards list only fields that have a value, such as "Login: user1".
            /// </summary>
            private void ExportAsTxt(StreamWriter writer)
            {
                D.Func();

                foreach (XCard card in _cards)
                {
                    writer.WriteLine("--------------------------------");
                    writer.WriteLine(card.Title);
                    writer.WriteLine("--------------------------------");

                    foreach (XField field in card.Fields)
                    {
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
                        // Notes are written as-is, so multi-line notes keep their line breaks; the
                        // WriteLine that follows ends the last line.
                        writer.Write(card.Notes);
                        writer.WriteLine();
                    }
                    writer.WriteLine();
                }
            }

            private void ExportAsCsv(StreamWriter writer)
            {
                D.Func();

                // The header has six columns, and each row below writes the same six in the same
                // order, the last one without a trailing comma.
                writer.Write("\"Title\",\"Login\",\"Password\",\"URL\",\"Notes\",\"OTP\"");
                writer.WriteLine();
                
                foreach (XCard card in _cards)
                {
                    // Only ordinary cards become rows: templates, items whose Type is not "card",
                    // and cards with a null Password are left out.
                    if (card.Type == "card" && !card.IsTemplate)
                    {
                        string password = card.Password;
                        if (password != null)
                        {
                            WriteCsvField(writer, card.Title);
                            WriteCsvField(writer, card.Login);
                            WriteCsvField(writer, password);
                            WriteCsvField(writer, card.Website);
                            WriteCsvField(writer, card.Notes);
                            WriteCsvField(writer, card.OneTimePassword, false);
                            writer.WriteLine();
                        }
                    }
                }
            }
            
            /// <summary>
            /// Every value is quoted and inner quotes are doubled, so commas and line breaks stay
            /// inside one field. Example: a"b becomes "a""b"; null or empty becomes "".
            /// </summary>
            private void WriteCsvField(StreamWriter writer, string text, bool withComma = true)
            {
                if (string.IsNullOrEmpty(text))
                {
                    writer.Write("\"\"");
                }
                else
                {
                    writer.Write("\"{0}\"", text.Replace("\"", "\"\"")); // double quote -> two double quotes
                }
                
                if (withComma)
                {
                    writer.Write(',');
                }
            }
        }
        
        private class ImportTask : DatabaseService.Task
        {
            private XDatabase _database;
            public override int What => 7;
            
            public ImportTask(XDatabase database)
            {
                _database = database;
            }

            /// <summary>
            /// Merges the imported database into the live one obtained from GetDatabase. Only when
            /// Merge reports a change does it save and ask SyncModel for a sync, which posts a
            /// further task. ReleaseDatabase receives the merged flag in finally, including when
            /// the save or the sync request throws.
            /// </summary>
            public override void Run()
            {
                D.Func();
                try
                {
                    Instance.OnImportDatabaseStarted();
                    XDatabase database = DatabaseModel.Instance.GetDatabase();
                    bool merged = false;
                    try
                    {
                        merged = database.Merge(_database);
                        if (merged)
                        {
                            DatabaseModel.Instance.SaveDatabase();
                            if (CloudModel.Instance.Cloud.CanSync())
                            {
                                SyncModel.Instance.SyncDatabase();
                            }
                        }
                    }
                    finally
                    {
                        DatabaseModel.Instance.ReleaseDatabase(merged);
                    }
                    Instance.OnImportDatabaseCompleted();
                }
                catch (Exception ex)
                {
                    D.Error(ex);
                    Instance.OnImportDatabaseFailed(ex.Message);
                }
            }
        }
        
        #region Events

        private void OnExportDatabaseStarted(string fileName)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.ExportDatabaseStarted, fileName);
        }
        
        private void OnExportDatabaseCompleted(string fileName)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.ExportDatabaseCompleted, fileName);
        }

        private void OnExportDatabaseFailed(string error)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.ExportDatabaseFailed, error);
        }

        private void OnImportDatabaseStarted()
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.ImportDatabaseStarted);
        }
        
        private void OnImportDatabaseCompleted()
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.ImportDatabaseCompleted);
        }

        private void OnImportDatabaseFailed(string error)
        {
            D.Func();
            ObservableUtils.NotifyUpdateAsync(this.ImportDatabaseFailed, error);
        }

        #endregion
        
        private static readonly Lazy<ExportImportModel> lazy = new Lazy<ExportImportModel>(() => new ExportImportModel());
    }
}
