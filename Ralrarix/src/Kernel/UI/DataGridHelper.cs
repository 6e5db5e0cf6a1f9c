/*
 * Binds a MemoryDataTable to a DataGrid and maps the grid's selection back to the underlying
 * DataRowEdit. SetData indexes every row by its keyFieldName value and binds the list built with
 * nameMapping. GetCurrentSelectRow reads that key from the selected list item and looks it up, so
 * SetData must run first and the list items must expose the key under keyFieldName.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Ralrarix.Database;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.UI;

namespace Ralrarix.Kernel.UI
{
    public class DataGridHelper
    {
        private DataGrid dataGrid;
        private string keyFieldName;
        private Hashtable<string, object> nameMapping;
        
        public DataGridHelper(DataGrid dataGrid, string keyFieldName, Hashtable<string, object> nameMapping)
        {
            this.dataGrid = dataGrid;
            this.keyFieldName = keyFieldName;
            this.nameMapping = nameMapping;
        }

        private Hashtable<object, DataRowEdit> hashRows = new Hashtable<object, DataRowEdit>();
        public void SetData(MemoryDataTable dataSet)
        {
            // A fresh table on each call drops rows from the previous data set; rows that share a
            // key leave only the last one.
            hashRows = new Hashtable<object, DataRowEdit>();
            foreach (DataRowEdit row in dataSet.Rows)
            {
                object key = row[keyFieldName];
                hashRows[key] = row;
            }
            List<object> list = dataSet.CreateListDataSource(nameMapping);
            dataGrid.ItemsSource = list;
        }
        public DataRowEdit GetCurrentSelectRow()
        {
            object selectedObject = dataGrid.SelectedItem;
            if (selectedObject == null)
            {
                return null;
            }

            object keyVal = DataSourceHelper.GetPropertyValue(selectedObject, keyFieldName);

            if (keyVal == null)
            {
                return null;
            }

            // The lookup uses the key's raw value, matching how rows were stored in SetData.
            return hashRows[keyVal];

        }
    }
}
