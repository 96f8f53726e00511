 namespace Exports.Excel.Data
{
    /// <summary>
    /// A Excel Data Row Infos intarface for Converter
    /// </summary>
    public interface IExcelDataRowInfos
    {
        /// <summary>
        /// Quantity of rows
        /// </summary>
        int RowCount { get; }


        /// <summary>
        /// Quantity of columns
        /// </summary>
        int ColumnsCount { get; }

        /// <summary>
        /// Dimension count (for exmaple 5 (0,1,2,3,4)) by columns
        /// </summary>
        int DimensionCount { get; }

        /// <summary>
        /// Colmns captions
        /// </summary>
        string[] ColumnsCaptions { get; }

        /// <summary>
        /// Following row as IEnumerable<string>
        /// </summary>
        /// <returns></returns>
        string[] NextRow();
    }
}
