/*
 * Merges the cell sets of several MDX queries into one DataTable and orders it for export. The
 * first cell set with at least one dimension and one indicator fixes the columns: string columns
 * dimention0, dimention1 and so on, then one column per indicator caption. Later cell sets with
 * fewer dimensions, such as subtotal queries, are padded so their values land under the same
 * indicator columns while their missing dimensions stay null. Build sorts by every dimension
 * column, moves the single all-null-dimension row to the end, labels it, and applies the caption
 * map. Add and Build lock on the same table, so they don't interleave.
 */
using Microsoft.AnalysisServices.AdomdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Exports.Excel
{
    class DataTableBuilder
    {
        /// <summary>
        /// Becomes true once columns exist; until then Build returns null and Add tries to create
        /// columns from each new cell set.
        /// </summary>
        bool isFirstGenerated;
        readonly DataTable dt = new DataTable();
        int dimentionsCount;
        int indicatorsCount;
        /// <summary>
        /// Maps generated column names to display captions; it is read only in Build, so it has to
        /// be set before Build runs.
        /// </summary>
        Dictionary<string, string> columnHeaders;

        public int DimentionsCount { get { return dimentionsCount; } }
        public int IndicatorsCount { get { return indicatorsCount; } }
        public Dictionary<string, string> ColumnHeaders { set { columnHeaders = value; } }

        public DataTable Build()
        {
            lock (dt)
            {
                if (!isFirstGenerated)
                {
                    return null;
                }

                // Sort returns a new table, so the builder's own table keeps its insertion order.
                DataTable result = DataTableSorter.Sort(dt, DimentionsCount);
                // Headers are applied after sorting because the sort expression is built from
                // column captions, which still equal the column names at this point.
                ApplyColumnHeaders(result, columnHeaders);
                return result;
            }
        }

        public bool Add(CellSet cs)
        {
            lock (dt)
            {
                // A null or empty cell set counts as success and adds nothing.
                if (cs == null)
                {
                    return true;
                }

                var decoder = new CellSetConverter(cs);

                if (decoder.TableRowCount == 0)
                {
                    return true;
                }

                var addResult = false;

                if (isFirstGenerated == false)
                {
                    // If the first non-empty cell set has no dimensions or no indicators, no
                    // columns are made and this call returns false; the next call tries again.
                    if (CreateTableColumns(decoder))
                    {
                        isFirstGenerated = true;
                    }
                }

                if (isFirstGenerated)
                {
                    addResult = AddRows(decoder);
                }

                return addResult;
            }
        }

        private bool CreateTableColumns(CellSetConverter decoder)
        {
            if (decoder.DimensionsCount < 1 || decoder.IndicatorsCount < 1)
            {
                return false;
            }

            // формирование заголовка
            for (int i = 0; i < decoder.DimensionsCount; i++)
            {
                dt.Columns.Add(string.Format("dimention{0}", i), typeof(string));
            }

            for (int i = 0; i < decoder.IndicatorsCount; i++)
            {
                dt.Columns.Add(decoder.IndicatorCaption(i));
            }

            this.dimentionsCount = decoder.DimensionsCount;
            this.indicatorsCount = decoder.IndicatorsCount;

            return true;
        }

        private bool AddRows(CellSetConverter decoder)
        {
            // A cell set wider than the table, or with a different indicator count, is rejected
            // whole and adds no rows.
            if (decoder.TableColumnCount > dt.Columns.Count)
            {
                return false;
            }

            if (decoder.IndicatorsCount != IndicatorsCount)
            {
                return false;
            }

            foreach (var row in decoder.DataRowItemArrays)
            {
                // Rows with fewer dimensions than the table are padded; rows with the same count
                // go in unchanged.
                var rowValues = (decoder.DimensionsCount < DimentionsCount)
                                    ? ComplimentSet((object[])row)
                                    : (object[])row;

                dt.Rows.Add(rowValues);
            }

            return true;
        }
        

        /// <summary>
        /// Spreads a short row over the full width: with 3 table dimensions and 2 indicators, [d0,
        /// v0, v1] becomes [d0, null, null, v0, v1]. A row with no dimensions gets all-null
        /// dimension columns, and that is how the summary row is later found.
        /// </summary>
        private object[] ComplimentSet(object[] array)
        {
            var result = new object[DimentionsCount + IndicatorsCount];
            Array.Copy(array, 0, result, 0, array.Length - IndicatorsCount);
            Array.Copy(array, array.Length - IndicatorsCount, result, DimentionsCount, IndicatorsCount);
            return result;
        }

        private static void ApplyColumnHeaders(DataTable dt, Dictionary<string, string> colHeaders)
        {
            foreach (DataColumn dc in dt.Columns)
            {
                // Columns with no entry in the map, or every column when the map is null, show
                // their own name.
                if (colHeaders != null && colHeaders.ContainsKey(dc.ColumnName))
                {
                    dc.Caption = colHeaders[dc.ColumnName];
                }
                else
                {
                    dc.Caption = dc.ColumnName;
                }
            }
        }
    }

    /// <summary>
    /// Sorts a table by its leading dimension columns and puts the grand total row last.
    /// </summary>
    class DataTableSorter
    {
        public static DataTable Sort(DataTable dt, int dimention, bool asc = true)
        {
            string filter = CreateRowFilterString(dt, dimention, asc);
            // The DefaultView sort expression orders the rows, and ToTable copies them in that
            // order into a new table.
            dt.DefaultView.Sort = filter;
            var dtSorted = dt.DefaultView.ToTable();
            // The summary row is moved before it is titled, since both steps find it by its null
            // dimensions and the title fills its first column.
            MoveSummaryToEnd(dtSorted, dimention);
            SetSummaryTitle(dtSorted, dimention);
            return dtSorted;
        }

        private static string CreateRowFilterString(DataTable dt, int dimention, bool asc)
        {
            var sb = new StringBuilder(256);

            // Called from Build with two dimensions, this gives "dimention0 ASC, dimention1 ASC".
            for (int i = 0; i < dimention; i++)
            {
                sb.Append(dt.Columns[i].Caption);
                sb.Append(asc ? " ASC" : " DESC");

                if (i < dimention - 1)
                {
                    sb.Append(", ");
                }
            }

            return sb.ToString();
        }

        private static void SetSummaryTitle(DataTable dt, int dimention)
        {
            var dr = GetSummaryRow(dt, dimention);
            if (dr != null)
            {
                dr[0] = "ИТОГО :";
            }
        }
        private static void MoveSummaryToEnd(DataTable dt, int dimention)
        {
            var dr = GetSummaryRow(dt, dimention);
            if (dr != null)
            {
                // The row is copied into a new row and the old one is removed, because a row
                // already in the table can't be re-added to move it.
                var newRow = dt.NewRow();
                newRow.ItemArray = dr.ItemArray;
                dt.Rows.Remove(dr);
                dt.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Finds the row whose dimension columns are all null, the total over every dimension; for
        /// two dimensions the filter is "dimention0 IS NULL AND dimention1 IS NULL".
        /// </summary>
        private static DataRow GetSummaryRow(DataTable dt, int dimention)
        {
            var dim = new List<string>(dimention);

            for (int i = 0; i < dimention; i++)
            {
                dim.Add(dt.Columns[i].ColumnName);
            }

            StringBuilder filter = new StringBuilder(512);
            for (int i = 0; i < dim.Count; i++)
            {
                filter.Append(string.Format("{0} IS NULL", dim[i]));
                if ((i + 1) < dim.Count)
                {
                    filter.Append(" AND ");
                }
            }

            var totalRows = dt.Select(filter.ToString());
            DataRow dr;

            // Returns null unless exactly one such row exists, so with none or several, rows stay
            // where sorting put them.
            if (totalRows.Length == 1)
            {
                dr = totalRows[0];
            }
            else
            {
                dr = null; // сборку ИТОГ_1, ИТОГ_2 ... не поддерживаем
            }

            return dr;
        }
    }


}
