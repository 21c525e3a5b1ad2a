using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;   // For getting DataBind information

namespace Spi4000App
{
    public static class DataGridHelper
    {
        public static void CutSelectedCells(DataGrid dataGrid)
        {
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

                e.ClipboardRowContent.Clear();
            };
        }

        public static void PasteData(DataGrid dataGrid, List<List<string>> data)
        {
            DataObject clipboardData = (DataObject)Clipboard.GetDataObject();
            if (clipboardData != null && clipboardData.GetDataPresent(DataFormats.CommaSeparatedValue))
            {
                var csvData = (string)clipboardData.GetData(DataFormats.CommaSeparatedValue);
                var rows = csvData.Split('\n');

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
            var selectedCells = dataGrid.SelectedItems;
            foreach (object selectedItem in selectedCells)
            {
                if (selectedItem is DataGridCellInfo)
                {
                    var cellInfo = (DataGridCellInfo)selectedItem;
                    var colInfo = cellInfo.Column;
                    var rowInfo = dataGrid.ItemContainerGenerator.ItemFromContainer(dataGrid.ItemContainerGenerator.ContainerFromItem(cellInfo.Item)) as List<string>;
                    if (rowInfo != null && colInfo  != null)
                    {
                        rowInfo.RemoveAt(colInfo.DisplayIndex);
                    }
                }
            }

            dataGrid.Items.Refresh();
        }
    }
}
