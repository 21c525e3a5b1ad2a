/*
 * Dialog that chooses between a local database file and a string from the SqlServerInput dialog,
 * both held in PDBConnectionViewModel. On OK it returns the chosen one in m_RetConnStr.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for DBConnection.xaml
    /// </summary>
    public partial class DBConnection : Window
    {
        public PDBConnectionViewModel PdbConnViewModel = new PDBConnectionViewModel();
        public string m_RetConnStr;

        public DBConnection()
        {
            // Init sets backing fields without change notifications, so it runs before DataContext
            // is assigned and the bindings read the initial values.
            PdbConnViewModel.Init();
            this.DataContext = PdbConnViewModel;
            InitializeComponent();
            m_RetConnStr = "";
        }

        private void OnBrowseLocalDB(object sender, RoutedEventArgs e)
        {
            OpenFileDialog DatabaseFileDialog = new OpenFileDialog();
            DatabaseFileDialog.InitialDirectory = @"";
            DatabaseFileDialog.Filter = "Database Files (*.mdb, *.mdf)|*.mdb;*.mdf";
            DatabaseFileDialog.RestoreDirectory = true;
            DatabaseFileDialog.ValidateNames = false;

            bool? returnValue = DatabaseFileDialog.ShowDialog();
            if (returnValue == true)
            {
                PdbConnViewModel.LocalDatabaseStr = DatabaseFileDialog.FileName;
            }
        
        }

        private void OnSetupSQLDB(object sender, RoutedEventArgs e)
        {
            SqlServerInput sqlInput = new SqlServerInput();
            sqlInput.ShowDialog();
            // Only an OK result replaces the SQL string; cancelling keeps the previous value.
            if (sqlInput.DialogResult == true)
            {
                PdbConnViewModel.SQLConnStr = sqlInput.m_FillSQLDatabase;
            }
              
        }

        private void OnLocalDBRadioBtnCheck(object sender, RoutedEventArgs e)
        {
            PdbConnViewModel.bIsLocalEnabled = true;
        }

        private void OnSQLRadioBtnCheck(object sender, RoutedEventArgs e)
        {
            PdbConnViewModel.bIsLocalEnabled = false;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Chooses by the local flag alone, ignoring the other string even if it is filled.
            // Cancel leaves m_RetConnStr empty, so callers check DialogResult.
            m_RetConnStr = (PdbConnViewModel.bIsLocalEnabled == true) ? PdbConnViewModel.LocalDatabaseStr : PdbConnViewModel.SQLConnStr;
            this.DialogResult = true;
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
