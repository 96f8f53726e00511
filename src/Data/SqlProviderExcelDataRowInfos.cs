/*
 * Exposes an open SqlDataReader through IExcelDataRowInfos, turning each record into a string
 * array on demand. Rows stream forward only: every NextRow call advances the reader, and once Read
 * returns false the method returns null. Captions and dimension count come from the constructor.
 * The reader is neither opened nor disposed here, so the caller must keep it open until reading
 * ends.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Exports.Excel.Data
{
    /// <summary>
    /// Class-wrapper for SqlDataProvider to IExcelDataRowInfos
    /// </summary>
    public class SqlProviderExcelDataRowInfos : IExcelDataRowInfos
    {
        /// <summary>
        /// Forward-only cursor shared with the caller. Its position is the only row state this
        /// class has.
        /// </summary>
        private SqlDataReader _dr;
        private string[] _columnCaptions;
        private int _dimensionCount;

        public SqlProviderExcelDataRowInfos(
            SqlDataReader dr,
            string[] columnCaptions,
            int dimensionCount)
        {
            _dimensionCount = dimensionCount;
            _columnCaptions = columnCaptions;
            _dr = dr;
        }

        /// <summary>
        /// Quantity of rows
        /// </summary>
        public int RowCount
        {
            // RecordsAffected counts rows changed by insert, update or delete statements in the
            // batch, not the rows the reader returns.
            get { return _dr.RecordsAffected; }
        }

        /// <summary>
        /// Quantity of columns
        /// </summary>
        public int ColumnsCount
        {
            // Taken from the caption array, so it equals the number of captions supplied rather
            // than the reader's field count.
            get { return _columnCaptions.Length; }
        }

        /// <summary>
        /// Dimension count (for exmaple 5 (0,1,2,3,4)) by columns
        /// </summary>
        public int DimensionCount
        {
            get { return _dimensionCount; }
        }

        /// <summary>
        /// Columns captions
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
            string[] arr = null;
            // Read both advances the reader and reports whether a row exists, so each row can be
            // fetched only once.
            if (_dr.Read())
            {
                arr = ToStringEnumerable(_dr, ColumnsCount).ToArray();
            }
            return arr;
        }

        private static IEnumerable<string> ToStringEnumerable(SqlDataReader dr, int columnsCount)
        {
            // The array length follows the reader's FieldCount, and DBNull values become empty
            // strings.
            for (int i = 0; i < dr.FieldCount; i++)
            {
                yield return dr[i].ToString();
            }
        }
    }
}
