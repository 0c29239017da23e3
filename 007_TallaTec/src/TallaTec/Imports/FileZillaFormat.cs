/*
 * Reads an XML site-manager export and turns each non-null server entry into a card in the target
 * database. Convert deserializes the whole stream into the root object. AddFolder then walks the
 * folder tree depth-first and hands each server to AddCard, which builds the card and stores it
 * through the base class. Folders only guide the walk: no labels are made for them, so the
 * imported cards arrive flat, without their folder structure.
 */
using System.Windows;
using TallaTec.Support;
using System.Xml.Serialization;
using System.IO;
using TallaTec.Database.Xml;
using System;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class FileZillaFormat : ImportFormat
    {
        private const string NAME = "FileZilla";

        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION =
@"- Start FileZilla app on your computer
- Select 'File' > 'Site Manager...' in the menu
- Right-click on 'My Sites' in the tree view and select 'Export'
- Save the resulting XML file";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            var serializer = new XmlSerializer(typeof(FileZillaRoot));
            var fzRoot = (FileZillaRoot)serializer.Deserialize(stream);
            AddFolder(database, fzRoot.Servers);
        }

        private void AddFolder(XDatabase database, FileZillaFolder fzFolder)
        {
            D.Func();
            // The serializer leaves a folder or server list null when its element is absent, so
            // such a list is skipped rather than iterated.
            if (fzFolder != null)
            {
                if (fzFolder.Folders != null)
                {
                    // Subfolders are visited before the folder's own servers, so cards from nested
                    // folders are added first.
                    foreach (var subFolder in fzFolder.Folders)
                    {
                        AddFolder(database, subFolder);
                    }
                }

                if (fzFolder.Servers != null)
                {
                    foreach (var fzServer in fzFolder.Servers)
                    {
                        AddCard(database, fzServer);
                    }
                }
            }
        }

        private void AddCard(XDatabase database, FileZillaServer fzServer)
        {
            D.Func();
            if (fzServer != null)
            {
                var builder = new XCard.Builder().
                    SetTitle(fzServer.Name).
                    SetNotes(fzServer.Comments).
                    SetSymbol(@"server");

                builder.AddField(@"Host", fzServer.Host, @"website");
                // The port is stored as a plain text field and is not checked as a number.
                builder.AddField(@"Port", fzServer.Port, @"text");
                builder.AddField(@"User", fzServer.User, @"login");
                builder.AddField(@"Password", fzServer.Pass, @"password");
                builder.AddField(@"Local dir", fzServer.LocalDir, @"text");
                builder.AddField(@"Remote dir", fzServer.RemoteDir, @"text");

                AddToDatabase(database, builder.Build());
            }
        }
    }
}
