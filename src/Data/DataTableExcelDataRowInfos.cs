/*
 * Adapts an in-memory DataTable to IExcelDataRowInfos so a caller can pull rows one at a time as
 * string arrays. Row and column counts are read live from the table. Captions and dimension count
 * are kept exactly as passed to the constructor. A private cursor advances on each NextRow call,
 * and nothing rewinds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Exports.Excel.Data
{
    /// <summary>
    /// Class-Adapter for DataTable to IExcelDataRowInfos
    /// </summary>
    public class DataTableExcelDataRowInfos : IExcelDataRowInfos
    {
        DataTable _dataTable;
        string[] _columnCaptions;
        int _dimensionCount;

        /// <summary>
        /// Index of the next row NextRow will return. It starts at 0 and only grows, so after the
        /// last row every call yields null.
        /// </summary>
        int _rowsNumber;

        public DataTableExcelDataRowInfos(DataTable dataTable, string[] columnCaptions, int dimensionCount)
        {
            _dimensionCount = dimensionCount;
            _columnCaptions = columnCaptions;
            _dataTable = dataTable;
            _rowsNumber = 0;
        }

        /// <summary>
        /// Quantity of rows
        /// </summary>
        public int RowCount
        {
            // Counts all rows in the table, no matter how many NextRow has already consumed.
            get { return _dataTable.Rows.Count; }
        }

        /// <summary>
        /// Quantity of columns
        /// </summary>
        public int ColumnsCount
        {
            // Read from the table's columns, not from the caption array, so the two lengths are
            // independent of each other.
            get { return _dataTable.Columns.Count; }
        }

        /// <summary>
        /// Dimension count (for exmaple 5 (0,1,2,3,4)) by columns
        /// </summary>
        public int DimensionCount
        {
            get { return _dimensionCount; }
        }

        /// <summary>
        /// Colmns captions
        /// </summary>
        public string[] ColumnsCaptions
        {
            get { return _columnCaptions; }
        }

        /// <summary>
        /// Following row as IEnumerable<string>
        /// </summary>
        /// <returns></returns>
        public string[] NextRow()
        {
            // With 3 rows, successive calls return rows 0, 1 and 2 and then null. The
            // post-increment moves the cursor past the row being returned.
            if (_rowsNumber < _dataTable.Rows.Count)
            {
                DataRow dr = _dataTable.Rows[_rowsNumber++];
                return ToStringEnumerable(dr).ToArray();
            }
            else
                return null;
        }

        private IEnumerable<string> ToStringEnumerable(DataRow dr)
        {
            for (int i = 0; i < ColumnsCount; i++)
            {
                // DBNull cells become empty strings, so a null and empty text look the same in the
                // output.
                yield return dr[i].ToString();
            }
        }
    }
}
