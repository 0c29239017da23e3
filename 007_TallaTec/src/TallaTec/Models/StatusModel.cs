/*
 * Holds the status-bar text in one shared instance. It starts with the localized ready message and
 * raises a Text change notification only when a different value is set, so bound views refresh
 * without repeated updates.
 */
using System.ComponentModel;
using TallaTec.Strings;

namespace TallaTec.Models
{
    public class StatusModel : INotifyPropertyChanged
    {
        public const string TEXT_PROPERTY = "Text";

        private static StatusModel _instance;

        private string _text;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get { return _text; }
            set
            {
                // Setting an equal string again raises no notification, because the comparison is
                // by string value.
                if (_text != value)
                {
                    _text = value;
                    NotifyPropertyChanged(TEXT_PROPERTY);
                }
            }
        }

        public static StatusModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new StatusModel();
                return _instance;
            }
        }

        private StatusModel()
        {
            D.Func();

            // The first value is written to the field directly, so no notification is raised
            // during construction.
            _text = StringModel.GetString("ready_message");
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
