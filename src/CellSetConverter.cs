/*
 * Flattens an ADOMD cell set into table rows. The row axis (axis 1) supplies the leading dimension
 * captions, and the column axis (axis 0) supplies one numeric value per tuple. GetDataRowItemArray
 * writes the dimension captions first and the indicator values after them, so each array has
 * DimensionsCount + IndicatorsCount slots. DataRowItemArrays yields these arrays row by row. A
 * cell set with only a column axis has zero dimensions, so its rows hold values alone.
 */
using Microsoft.AnalysisServices.AdomdClient;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Exports.Excel
{
    class CellSetConverter
    {
        /// <summary>
        /// The wrapped cell set, set once in the constructor, which rejects null.
        /// </summary>
        readonly CellSet cs;


        /// <summary>
        /// Takes the member count of the first row tuple as the width for every row; it is 0 when
        /// the cell set has no row axis.
        /// </summary>
        internal int DimensionsCount
        {
            get
            {
                if (cs.Axes.Count >= 2)
                {
                    return cs.Axes[1].Set.Tuples[0].Members.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// One indicator per tuple on the column axis, which is also the number of cells in each
        /// row.
        /// </summary>
        internal int IndicatorsCount
        {
            get
            {
                return cs.Axes[0].Set.Tuples.Count;
            }
        }

        internal string DimentionCaption(int index)
        {
            if (index < 0 || index > cs.Axes[1].Set.Tuples.Count - 1)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return cs.Axes[1].Set.Tuples[index].Members[0].Caption;
        }

        internal string IndicatorCaption(int index)
        {
            if (index < 0 || index > cs.Axes[0].Set.Tuples.Count - 1)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return cs.Axes[0].Set.Tuples[index].Members[0].Caption;
        }

        internal int TableColumnCount
        {
            get
            {
                return DimensionsCount + IndicatorsCount;
            }
        }

        internal int TableRowCount
        {
            get
            {
                // Cells are laid out row by row, so 12 cells with 3 indicators give 4 rows.
                return cs.Cells.Count / cs.Axes[0].Set.Tuples.Count;
            }
        }

        internal CellSetConverter(CellSet cs)
        {
            if (cs == null)
            {
                throw new ArgumentNullException("cs", "Параметр не может быть null");
            }

            this.cs = cs;
        }

        internal IEnumerable DataRowItemArrays
        {
            get
            {
                var tableRows = TableRowCount;
                for (int i = 0; i < tableRows; i++)
                {
                    // Lazy: each array is built only when the consumer asks for the next one.
                    yield return GetDataRowItemArray(i);
                }
            }
        }


        //метод проверяет попадание индекса в рамки набора данных
        //пришедшую строку заполняет данными для последующего добавления в таблицу c измерениями и значениями
        internal object[] GetDataRowItemArray(int index)
        {
            // Valid indexes run from 0 to TableRowCount - 1.
            if (index < 0 || index > TableRowCount - 1)
            {
                throw new IndexOutOfRangeException();
            }

            var result = new object[TableColumnCount];

            // Both helpers fill the same array: dimensions in slots 0 to DimensionsCount - 1,
            // indicators in the slots after them.
            AddDimentionValues(result, index);
            AddIndicatorValues(result, index);

            return result;
        }


        private void AddIndicatorValues(object[] rowData, int row)
        {
            var iCount = IndicatorsCount;
            var dCount = DimensionsCount;
            for (int i = 0; i < IndicatorsCount; i++)
            {
                // Cells are row-major: for row 2 with 3 indicators, indicator 1 is cell 7.
                var val = cs.Cells[(row * iCount) + i].Value;

                try
                {
                    // Rounds to two decimals; any value that Convert.ToDecimal can't handle is set
                    // to 0 in the catch.
                    val = Math.Round(Convert.ToDecimal(val), 2);
                }
                catch
                {
                    val = decimal.Zero;
                }

                rowData[dCount + i] = val;
            }
        }
        private void AddDimentionValues(object[] rowData, int row)
        {
            for (int d = 0; d < DimensionsCount; d++)
            {
                // Member d of the row tuple becomes dimension column d.
                rowData[d] = cs.Axes[1].Set.Tuples[row].Members[d].Caption;
            }

        }
    }
}
