/*
 * Holds one lazily created instance whose erase step resets two stored settings: update checks at
 * startup are turned back on and the wrong-password counter goes to zero.
 */
using TallaTec.Properties;

namespace TallaTec.Models {
    public class OptionsModel {
        private static OptionsModel _instance;
        public static OptionsModel Instance {
            get {
                if (_instance == null) {
                    _instance = new OptionsModel();
                }
                return _instance;
            }
        }
        
        private OptionsModel() {
            D.Func();
        }

        public void EraseData() {
            D.Func();
            Settings.Default.CheckForUpdatesAtStartup = true;
            Settings.Default.WrongPasswordAttempts = 0;
            // Without this, the reset values would last only for the current run.
            Settings.Default.Save();
        }
    }
}
