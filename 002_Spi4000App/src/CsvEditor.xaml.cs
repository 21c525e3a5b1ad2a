/*
 * Loads a comma-separated file into a list of rows, each row a list of fields, and shows it in a
 * DataGrid. The cut, copy, paste and delete-row menu items hand the grid, and for paste and delete
 * the same list, to DataGridHelper. Edits made there land in csvData, and Save writes that list
 * back out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;

namespace Spi4000App
{
    public partial class CsvEditor : Window
    {
        /// <summary>
        /// Holds the grid's rows. It is the grid's ItemsSource, and loading, pasting and deleting
        /// all change it in place.
        /// </summary>
        private List<List<string>> csvData;

        public CsvEditor()
        {
            InitializeComponent();
            csvData = new List<List<string>>();
            // The sample file is shown only where it exists; otherwise the grid starts empty.
            if (File.Exists("C:\\temp\\test.csv"))
                LoadCsvData("C:\\temp\\test.csv");
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "CSV Files|*.csv|All Files|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                var filePath = openFileDialog.FileName;
                LoadCsvData(filePath);
            }
        }

        private void SaveFile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "CSV Files|*.csv|All Files|*.*";
            if (saveFileDialog.ShowDialog() == true)
            {
                var filePath = saveFileDialog.FileName;
                SaveCsvData(filePath);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just this window.
            Application.Current.Shutdown();
        }

        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            DataGridHelper.CutSelectedCells(csvDataGrid);
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            DataGridHelper.CopySelectedCells(csvDataGrid);
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            DataGridHelper.PasteData(csvDataGrid, csvData);
        }

        private void DeleteRow_Click(object sender, RoutedEventArgs e)
        {
            DataGridHelper.DeleteSelectedRows(csvDataGrid, csvData);
        }

        private void LoadCsvData(string filePath)
        {
            csvData.Clear();

            // Every line becomes one row, split on each comma, so rows can differ in length. An
            // empty line gives a row with one empty field.
            using (var reader = new StreamReader(filePath))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    var values = line.Split(',');

                    csvData.Add(new List<string>(values));
                }
            }

            // Each row is a list of fields, so each column shows the field at its index.
            csvDataGrid.AutoGenerateColumns = false;
            csvDataGrid.Columns.Clear();
            // Columns are added while any row still has more than i fields, so the column count
            // equals the longest row. Rows of 3 and 5 fields give five columns headed "1" to "5".
            // An empty file gives no columns.
            for (int i = 0; csvData.Exists(row => row.Count > i); i++)
            {
                csvDataGrid.Columns.Add(new DataGridTextColumn { Header = (i + 1).ToString(), Binding = new Binding("[" + i + "]") });
            }
            csvDataGrid.ItemsSource = csvData;
            // The list is the same one after a second open, so the grid is told to read it again.
            csvDataGrid.Items.Refresh();
        }

        private void SaveCsvData(string filePath)
        {
            // The file is overwritten. Each row is written as its fields joined by commas, one
            // line per row.
            using (var writer = new StreamWriter(filePath))
            {
                foreach (var rowValues in csvData)
                {
                    var line = string.Join(",", rowValues);
                    writer.WriteLine(line);
                }
            }
        }
    }
}
