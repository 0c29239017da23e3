/*
 * Holds a single, lazily created registry of the supported import formats and finds them by
 * display name. The constructor creates every format object once, so each lookup returns the same
 * instance. As a result, any state a format keeps in fields persists between imports unless its
 * Reset is called. GetNames returns the display names sorted, and GetFormat maps a chosen name
 * back to its instance.
 */
using System;
using System.Collections.Generic;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class ImportFormatFactory
    {
        /// <summary>
        /// Lazy&lt;T&gt; uses thread-safe initialization by default, so concurrent first reads of
        /// Instance still build only one factory.
        /// </summary>
        private static readonly Lazy<ImportFormatFactory> LAZY =
            new Lazy<ImportFormatFactory>(() => new ImportFormatFactory());
        
        public static ImportFormatFactory Instance
        {
            get { return LAZY.Value; }
        }
        
        /// <summary>
        /// Kept in registration order; GetFormat returns the first match, so if two formats shared
        /// a name the earlier one would win.
        /// </summary>
        private List<ImportFormat> _formats;

        /// <summary>
        /// Private so Instance is the only way to obtain a factory; every format object is created
        /// here the first time Instance is read.
        /// </summary>
        private ImportFormatFactory()
        {
            D.Func();
            _formats = new List<ImportFormat>();
            // This order doesn't affect GetNames, which sorts; it only decides which entry wins a
            // name clash in GetFormat.
            _formats.Add(new OnePasswordPifFormat());
            _formats.Add(new OnePassword7CsvFormat());
            _formats.Add(new OnePassword8CsvFormat());
            _formats.Add(new OnePasswordPuxFormat());
            _formats.Add(new AccessManagerFormat());
            _formats.Add(new AcrylicWalletFormat());
            _formats.Add(new AmPFormat());
            _formats.Add(new AnyPasswordFormat());
            _formats.Add(new AvastPasswordsFormat());
            _formats.Add(new AviraFormat());
            _formats.Add(new AWalletFormat());
            _formats.Add(new BlackBerryPasswordKeeperFormat());
            _formats.Add(new BitwardenCsvFormat());
            _formats.Add(new BitwardenJsonFormat());
            _formats.Add(new BFoldersFormat());
            _formats.Add(new BraveFormat());
            _formats.Add(new CodeWalletFormat());
            _formats.Add(new DashlaneJsonFormat());
            _formats.Add(new DashlaneCsvFormat());
            _formats.Add(new DataVaultFormat());
            _formats.Add(new DobysoftKeyPassFormat());
            _formats.Add(new EdgeFormat());
            _formats.Add(new EnpassFormat());
            _formats.Add(new EWalletFormat());
            _formats.Add(new FileZillaFormat());
            _formats.Add(new FirefoxFormat());
            _formats.Add(new FSecureFormat());
            _formats.Add(new CommonCsvFormat());
            _formats.Add(new ChromeFormat());
            _formats.Add(new HandySafeFormat());
            _formats.Add(new KasperskyPasswordManagerFormat());
            _formats.Add(new KeePassFormat());
            _formats.Add(new Keepass2AndroidFormat());
            _formats.Add(new KeePassXFormat());
            _formats.Add(new KeeperFormat());
            _formats.Add(new KuffsPasswordSafeFormat());
            _formats.Add(new LastPassFormat());
            _formats.Add(new MindWalletFormat());
            _formats.Add(new MoxierWalletFormat());
            _formats.Add(new MSecure4Format());
            _formats.Add(new MSecure5Format());
            _formats.Add(new MSecure6Format());
            _formats.Add(new MyPasswordsFormat());
            _formats.Add(new MyKiFormat());
            _formats.Add(new NordPassFormat());
            _formats.Add(new NortonIdentitySafeFormat());
            _formats.Add(new NSWalletFormat());
            _formats.Add(new OISafeFormat());
            _formats.Add(new OperaFormat());
            _formats.Add(new OneKeyFormat());
            _formats.Add(new PassdroidFormat());
            _formats.Add(new PasspackFormat());
            _formats.Add(new PassWalletFormat());
            _formats.Add(new Password360Format());
            _formats.Add(new PasswordAgentFormat());
            _formats.Add(new PasswordBossFormat());
            _formats.Add(new PasswordCommanderFormat());
            _formats.Add(new PasswordCorralFormat());
            _formats.Add(new PasswordDepotFormat());
            _formats.Add(new PasswordDragonFormat());
            _formats.Add(new PasswordGorillaFormat());
            _formats.Add(new PasswordsPlusFormat());
            _formats.Add(new PasswordSafeFormat());
            _formats.Add(new PasswordSaverFormat());
            _formats.Add(new PasswordsMaxFormat());
            _formats.Add(new PocketFormat());
            _formats.Add(new RhythmPasswordSafeFormat());
            _formats.Add(new PasswordSafeAppFormat());
            _formats.Add(new PasswordSafeAndRepositoryFormat());
            _formats.Add(new RememBearFormat());
            _formats.Add(new RoboFormFormat());
            _formats.Add(new S10PasswordVaultFormat());
            _formats.Add(new TallaTecFormat());
            _formats.Add(new SafePlusFormat());
            _formats.Add(new SecretsFormat());
            _formats.Add(new SecretSafeFormat());
            _formats.Add(new SecureSafeFormat());
            _formats.Add(new SecureWordFormat());
            _formats.Add(new SpbWalletFormat());
            _formats.Add(new SplashIDFormat());
            _formats.Add(new SteganosFormat());
            _formats.Add(new StickyPasswordFormat());
            _formats.Add(new SubsemblyWalletFormat());
            _formats.Add(new TrendMicroFormat());
            _formats.Add(new TheVaultFormat());
            _formats.Add(new TrueKeyFormat());
            _formats.Add(new UPMFormat());
            _formats.Add(new WinAuthFormat());
            _formats.Add(new ZohoVaultFormat());
        }

        /// <summary>
        /// Builds a new list on each call, so callers can modify it without affecting the registry.
        /// </summary>
        public List<string> GetNames()
        {
            var names = new List<string>();
            foreach (var format in _formats)
            {
                names.Add(format.Name);
            }
            // List<string>.Sort uses the default string comparer, which is culture-sensitive, so
            // the order can differ between locales.
            names.Sort();
            return names;
        }

        /// <summary>
        /// Linear search over all formats, with an exact, case-sensitive ordinal comparison against
        /// each Name.
        /// </summary>
        public ImportFormat GetFormat(string name)
        {
            D.Func(name);
            foreach (var format in _formats)
            {
                if (format.Name == name)
                {
                    return format;
                }
            }
            // A name with no match, null included, gives null, so callers must check the result
            // before calling Convert.
            return null; 
        }
    }
}
