using System.Windows.Input;

namespace TallaTec
{
    /// <summary>
    /// The routed commands of the main window and the card editor; their text is the menu caption.
    /// </summary>
    public static class Commands
    {
        public static readonly RoutedUICommand About = new RoutedUICommand("About", "About", typeof(Commands));
        public static readonly RoutedUICommand AddCard = new RoutedUICommand("Add card", "AddCard", typeof(Commands));
        public static readonly RoutedUICommand AddCreditCard = new RoutedUICommand("Add credit card", "AddCreditCard", typeof(Commands));
        public static readonly RoutedUICommand AddIdPassport = new RoutedUICommand("Add ID or passport", "AddIdPassport", typeof(Commands));
        public static readonly RoutedUICommand AddLabel = new RoutedUICommand("Add label", "AddLabel", typeof(Commands));
        public static readonly RoutedUICommand AddNote = new RoutedUICommand("Add note", "AddNote", typeof(Commands));
        public static readonly RoutedUICommand AddTemplate = new RoutedUICommand("Add template", "AddTemplate", typeof(Commands));
        public static readonly RoutedUICommand AddTotp = new RoutedUICommand("Add one-time password", "AddTotp", typeof(Commands));
        public static readonly RoutedUICommand AddWebAccount = new RoutedUICommand("Add web account", "AddWebAccount", typeof(Commands));
        public static readonly RoutedUICommand ChangePassword = new RoutedUICommand("Change password", "ChangePassword", typeof(Commands));
        public static readonly RoutedUICommand CheckForUpdates = new RoutedUICommand("Check for updates", "CheckForUpdates", typeof(Commands));
        public static readonly RoutedUICommand CheckPasswords = new RoutedUICommand("Check passwords", "CheckPasswords", typeof(Commands));
        public static readonly RoutedUICommand CloseWindow = new RoutedUICommand("Close window", "CloseWindow", typeof(Commands));
        public static readonly RoutedUICommand ConfigureCloud = new RoutedUICommand("Configure cloud", "ConfigureCloud", typeof(Commands));
        public static readonly RoutedUICommand Database1 = new RoutedUICommand("Database 1", "Database1", typeof(Commands));
        public static readonly RoutedUICommand Database2 = new RoutedUICommand("Database 2", "Database2", typeof(Commands));
        public static readonly RoutedUICommand Database3 = new RoutedUICommand("Database 3", "Database3", typeof(Commands));
        public static readonly RoutedUICommand Database4 = new RoutedUICommand("Database 4", "Database4", typeof(Commands));
        public static readonly RoutedUICommand Database5 = new RoutedUICommand("Database 5", "Database5", typeof(Commands));
        public static readonly RoutedUICommand DatabaseInfo = new RoutedUICommand("Database info", "DatabaseInfo", typeof(Commands));
        public static readonly RoutedUICommand EditCard = new RoutedUICommand("Edit card", "EditCard", typeof(Commands));
        public static readonly RoutedUICommand EraseData = new RoutedUICommand("Erase data", "EraseData", typeof(Commands));
        public static readonly RoutedUICommand ExitApp = new RoutedUICommand("Exit", "ExitApp", typeof(Commands));
        public static readonly RoutedUICommand Export = new RoutedUICommand("Export", "Export", typeof(Commands));
        public static readonly RoutedUICommand Generator = new RoutedUICommand("Password generator", "Generator", typeof(Commands));
        public static readonly RoutedUICommand GoWindows10 = new RoutedUICommand("Go windows 1 0", "GoWindows10", typeof(Commands));
        public static readonly RoutedUICommand Help = new RoutedUICommand("Help", "Help", typeof(Commands));
        public static readonly RoutedUICommand Import = new RoutedUICommand("Import", "Import", typeof(Commands));
        public static readonly RoutedUICommand Lock = new RoutedUICommand("Lock", "Lock", typeof(Commands));
        public static readonly RoutedUICommand ManageDatabases = new RoutedUICommand("Manage databases", "ManageDatabases", typeof(Commands));
        public static readonly RoutedUICommand Options = new RoutedUICommand("Options", "Options", typeof(Commands));
        public static readonly RoutedUICommand PasswordHistory = new RoutedUICommand("Password history", "PasswordHistory", typeof(Commands));
        public static readonly RoutedUICommand Premium = new RoutedUICommand("Premium", "Premium", typeof(Commands));
        public static readonly RoutedUICommand Search = new RoutedUICommand("Search", "Search", typeof(Commands));
        public static readonly RoutedUICommand Setup = new RoutedUICommand("Setup", "Setup", typeof(Commands));
        public static readonly RoutedUICommand Sorting = new RoutedUICommand("Sorting", "Sorting", typeof(Commands));
        public static readonly RoutedUICommand Sync = new RoutedUICommand("Sync", "Sync", typeof(Commands));
        public static readonly RoutedUICommand YouTube = new RoutedUICommand("YouTube", "YouTube", typeof(Commands));
        public static readonly RoutedUICommand AddAnotherField = new RoutedUICommand("Add another field", "AddAnotherField", typeof(Commands));
        public static readonly RoutedUICommand Autofill = new RoutedUICommand("Autofill", "Autofill", typeof(Commands));
        public static readonly RoutedUICommand DiscardChanges = new RoutedUICommand("Discard changes", "DiscardChanges", typeof(Commands));
        public static readonly RoutedUICommand OrganizeFields = new RoutedUICommand("Organize fields", "OrganizeFields", typeof(Commands));
        public static readonly RoutedUICommand SaveAndClose = new RoutedUICommand("Save and close", "SaveAndClose", typeof(Commands));
        public static readonly RoutedUICommand SaveAsTemplate = new RoutedUICommand("Save as template", "SaveAsTemplate", typeof(Commands));
        public static readonly RoutedUICommand SelectColor = new RoutedUICommand("Select color", "SelectColor", typeof(Commands));
        public static readonly RoutedUICommand SelectSymbol = new RoutedUICommand("Select symbol", "SelectSymbol", typeof(Commands));
        public static readonly RoutedUICommand SetLabels = new RoutedUICommand("Set labels", "SetLabels", typeof(Commands));
        public static readonly RoutedUICommand UseCustomIcon = new RoutedUICommand("Use custom icon", "UseCustomIcon", typeof(Commands));
        public static readonly RoutedUICommand UseWebsiteIcon = new RoutedUICommand("Use website icon", "UseWebsiteIcon", typeof(Commands));
    }
}
