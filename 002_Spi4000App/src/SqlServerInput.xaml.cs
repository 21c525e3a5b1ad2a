/*
 * Asks for a SQL Server name and a database name in a dialog whose fields bind to a small view
 * model, and on OK joins them into a connection string left in m_FillSQLDatabase with DialogResult
 * true; Cancel just returns false. Callers read the field after ShowDialog returns true.
 */
using System;
using System.Windows;

using PelneRix;


namespace Spi4000App
{
    public class SQLServerDispalyViewModel : ViewModelBase
    {
        private string _SQLServer;
        private string _SqlDatabaseStr;

        public string SqlServerStr
        {
            get => _SQLServer;
            set
            {
                // Raises a change only for a real change, so writing back the same text sends no
                // notification.
                if (value != _SQLServer)
                {
                    _SQLServer = value;
                    OnPropertyChanged("SqlServerStr");
                }
            }
        }


        public string SqlDatabaseStr
        {
            get => _SqlDatabaseStr;
            set
            {
                if (value != _SqlDatabaseStr)
                {
                    _SqlDatabaseStr = value;
                    OnPropertyChanged("SqlDatabaseStr");
                }
            }
        }

        public void Init()
        {
            // Sets the backing fields directly, so no notification is raised; it makes both
            // strings empty rather than null before OnOk calls EndsWith on them.
            _SQLServer = "";
            _SqlDatabaseStr = "";
        }
    }


    public partial class SqlServerInput : Window
    {
        private SQLServerDispalyViewModel screenModel = new SQLServerDispalyViewModel();

        public String m_FillSQLDatabase = "";

        public SqlServerInput()
        {
            DataContext = screenModel;
            InitializeComponent();
            this.screenModel.Init();
        }


        private void OnOk(object sender, EventArgs e)
        {
            // Removes one trailing semicolon so the joined string does not get ";;": "Srv;"
            // becomes "Srv", giving "Server=Srv;Database=Db;". Writing back through the setter
            // updates the box.
            if (this.screenModel.SqlServerStr.EndsWith(";"))
                screenModel.SqlServerStr = screenModel.SqlServerStr.Substring(0, this.screenModel.SqlServerStr.Length - 1);
            if (this.screenModel.SqlDatabaseStr.EndsWith(";"))
                screenModel.SqlDatabaseStr = screenModel.SqlDatabaseStr.Substring(0, this.screenModel.SqlDatabaseStr.Length - 1);

            this.m_FillSQLDatabase = "Server=" + screenModel.SqlServerStr + ";Database=" + screenModel.SqlDatabaseStr + ";";

            // This value is what ShowDialog returns to the caller.
            DialogResult = true;
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
