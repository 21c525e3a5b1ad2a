/*
 * View model for the connection dialog. Each setter stores the value and raises OnPropertyChanged
 * only when the value differs, so repeated equal assignments send no notifications.
 * bIsLocalEnabled and bSQLEnabled are kept as complements of each other.
 */
using System.Windows;
using System.Windows.Controls;

using System.Media;


namespace Spi4000App
{
    public class PDBConnectionViewModel : ViewModelBase
    {
        private string _CurrentDatabaseStr;
        public string CurrentDatabaseStr
        {
            get { return _CurrentDatabaseStr; }
            set
            {
                if (value != _CurrentDatabaseStr)
                {
                    _CurrentDatabaseStr = value;
                    OnPropertyChanged("CurrentDatabaseStr");
                }
            }
        }

        private string _LocalDatabaseStr;
        public string LocalDatabaseStr
        {
            get { return _LocalDatabaseStr; }
            set 
            {
                if (value != _LocalDatabaseStr)
                {
                    _LocalDatabaseStr = value;
                    OnPropertyChanged("LocalDatabaseStr"); 
                }
            }
        }

        private string _SQLConnStr;
        public string SQLConnStr
        {
            get { return _SQLConnStr; }
            set
            {
                if (value != _SQLConnStr)
                {
                    _SQLConnStr = value;
                    OnPropertyChanged("SQLConnStr");
                }
            }
        }

        private bool _bIsLocalEnabled;
        public bool bIsLocalEnabled
        {
            get { return _bIsLocalEnabled; }
            set
            {
                // Writes the other flag's backing field directly and raises both names, so
                // controls bound to either flag refresh. For example, setting this to false makes
                // bSQLEnabled true and fires two notifications.
                if (value != _bIsLocalEnabled)
                {
                    _bIsLocalEnabled = value;
                    _bSQLEnabled = !_bIsLocalEnabled;
                    OnPropertyChanged("bIsLocalEnabled");
                    OnPropertyChanged("bSQLEnabled");
                }
            }
        }

        private bool _bSQLEnabled;
        public bool bSQLEnabled
        {
            get { return _bSQLEnabled; }
            set
            {
                if (value != _bSQLEnabled)
                {
                    _bSQLEnabled = value;
                    _bIsLocalEnabled = !_bSQLEnabled;
                    OnPropertyChanged("bIsLocalEnabled");
                    OnPropertyChanged("bSQLEnabled");
                }
            }
        }

        /// <summary>
        /// Writes backing fields without notifications, so it has to run before the view binds, as
        /// DBConnection does; called later, bound controls would not update. It starts in local
        /// mode.
        /// </summary>
        public void Init()
        {
            _CurrentDatabaseStr = "";
            _LocalDatabaseStr = "";
            _SQLConnStr = "";
            _bIsLocalEnabled = true;
            _bSQLEnabled = false;
        }

    }

}
