/*
 * Provides clipboard and deletion actions for a DataGrid whose rows are List<string> objects.
 * These objects are also elements of a backing list. Paste and delete change that list directly.
 * Because a List<T> raises no change notifications, each action ends by calling Items.Refresh so
 * the grid shows the new contents.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;   // For getting DataBind information
using System.Windows.Input;

namespace Spi4000App
{
    public static class DataGridHelper
    {
        public static void CutSelectedCells(DataGrid dataGrid)
        {
            // Copies before blanking, so the clipboard holds the values as they were.
            CopySelectedCells(dataGrid);
            DeleteSelectedCells(dataGrid);
        }

        public static void CopySelectedCells(DataGrid dataGrid)
        {
            dataGrid.CopyingRowClipboardContent += (sender, e) =>
            {
                var rowData = new List<string>();

                foreach (DataGridClipboardCellContent cell in e.ClipboardRowContent)
                {
                    rowData.Add(cell.Content.ToString());
                }
            };
            // The grid's own copy puts the selected cells on the clipboard, as text and as CSV.
            ApplicationCommands.Copy.Execute(null, dataGrid);
        }

        public static void PasteData(DataGrid dataGrid, List<List<string>> data)
        {
            // Only CSV-format clipboard data is pasted; anything else is ignored. Text is split
            // into rows on CRLF or LF, and each non-empty row is split on every comma. The rows
            // are added to the end of the list, not at the selection.
            DataObject clipboardData = (DataObject)Clipboard.GetDataObject();
            if (clipboardData != null && clipboardData.GetDataPresent(DataFormats.CommaSeparatedValue))
            {
                var csvData = (string)clipboardData.GetData(DataFormats.CommaSeparatedValue);
                var rows = csvData.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                foreach (var row in rows)
                {
                    if (!string.IsNullOrEmpty(row))
                    {
                        var cells = row.Split(',');
                        data.Add(new List<string>(cells));
                    }
                }

                dataGrid.Items.Refresh();
            }
        }

        public static void DeleteSelectedRows(DataGrid dataGrid, List<List<string>> data)
        {
            var selectedRows = dataGrid.SelectedItems;
            foreach (object selectedRow in selectedRows)
            {
                // Items that are not List<string>, such as a new-item placeholder, are skipped.
                // Remove takes out that same row object from the backing list.
                var rowData = selectedRow as List<string>;
                if (rowData != null)
                {
                    data.Remove(rowData);
                }
            }

            dataGrid.Items.Refresh();
        }

        private static void DeleteSelectedCells(DataGrid dataGrid)
        {
            var selectedCells = dataGrid.SelectedCells;
            foreach (object selectedItem in selectedCells)
            {
                if (selectedItem is DataGridCellInfo)
                {
                    var cellInfo = (DataGridCellInfo)selectedItem;
                    var colInfo = cellInfo.Column;
                    // A row scrolled out of view has no container, so the row is taken from the cell.
                    var rowInfo = cellInfo.Item as List<string>;
                    // The cell is emptied in place, so the fields after it keep their columns.
                    if (rowInfo != null && colInfo  != null && colInfo.DisplayIndex < rowInfo.Count)
                    {
                        rowInfo[colInfo.DisplayIndex] = "";
                    }
                }
            }

            dataGrid.Items.Refresh();
        }
    }
}
