/*
 * Streams a SpreadsheetML worksheet as text, one element per line, and gathers the strings it uses
 * into a shared string table. AddWorkSheet1 writes the sheet in a fixed order: header and column
 * widths, an optional merged title row, the caption row, the data rows with outline levels, then
 * the closing tags. Each text cell stores only an index into _sharedStrings, and _valsCount counts
 * every text cell. AddSharedStrings later writes that table as a separate part. The table and
 * count start empty in the constructor and are never reset, so they cover everything this instance
 * has written.
 */
using Exports.Excel.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace Exports.Excel
{
    public class ExcelWriter
    {
        /// <summary>
        /// Character code of 'A', the base for column letters.
        /// </summary>
        private const int ASCII_A = 65;
        /// <summary>
        /// Deepest outline level written; GroupLevel shifts levels down so none exceeds it.
        /// </summary>
        private const int MAX_GROUP_LEVEL = 7;
        private const double DEFAULT_ROW_HEIGHT = 15;

        StreamWriter writer;
        private Dictionary<string, int> _sharedStrings;
        /// <summary>
        /// Number of text cells written, repeats included; it becomes the count attribute of the
        /// shared string table, while the dictionary size gives the unique count.
        /// </summary>
        private int _valsCount;

        public int ValsCount
        {
            get { return _valsCount; }
        }

        public Dictionary<string, int> SharedStrings
        {
            get { return _sharedStrings; }
        }

        public ExcelWriter(StreamWriter writer)
        {
            this.writer = writer;
            _valsCount = 0;
            _sharedStrings = new Dictionary<string, int>();
        }

        public void AddEndDocument(string title, int columnsCount)
        {
            writer.WriteLine("</sheetData>");

            if (title != null)
            {
                writer.WriteLine("<mergeCells count=\"1\">");
                // Column numbers are zero-based here, so with 4 columns the title merge covers
                // A1:D1.
                writer.WriteLine("<mergeCell ref=\"A1:{0}1\"/>", NumberToAlphaCell(columnsCount - 1));
                writer.WriteLine("</mergeCells>");
            }

            writer.WriteLine("<pageMargins left=\"0.75\" right=\"0.75\" top=\"1\" bottom=\"1\" header=\"0.5\" footer=\"0.5\" />");
            writer.WriteLine("</worksheet>");
        }

        public void AddTitle(string title, int columnsCount)
        {
            // Row height grows with the title's line count: a two-line title gives 2 × 15 = 30.
            int rows = title.Count(c => c.Equals('\n')) + 1;

            writer.WriteLine("<row r=\"1\" spans=\"1:{0}\" ht=\"{1}\" customHeight=\"1\" x14ac:dyDescent=\"0.25\">", columnsCount, rows * DEFAULT_ROW_HEIGHT);
            writer.WriteLine("<c r=\"A1\" s=\"1\" t=\"s\">");
            WriteStringValue(title);
            writer.WriteLine("</c>");

            // The other cells of row 1 also get style 1, across the merged range.
            for (var j = 1; j < columnsCount; j++)
            {
                writer.WriteLine("<c r=\"{0}1\" s=\"1\"/>", NumberToAlphaCell(j));
            }

            writer.WriteLine("</row>");
        }

        //add to dictionary
        public void WriteStringValue(string value)
        {
            // A repeated string reuses its first index; a new one gets the dictionary size before
            // adding, so indexes run 0, 1, 2 and so on.
            if (!_sharedStrings.ContainsKey(value))
            {
                _sharedStrings.Add(value, _sharedStrings.Count);
            }

            _valsCount += 1;

            writer.WriteLine("<v>{0}</v>", _sharedStrings[value]);
        }

        //вычисляем цифру для иерархии строк
        private static int? GroupLevel(int dimensionCount, string[] rowStringsValues)
        {
            // Level is the index of the last non-empty dimension in an unbroken run from column 1:
            // with 3 dimensions, [X, Y, empty] gives 1, [X, Y, Z] gives 2, and [X, empty, empty]
            // gives null, so that row is not grouped. Column 0 is not checked.
            int? rowGroupLevel = null;

            //группировка строк
            for (var d = 1; d < dimensionCount; d++)
            {
                if (string.IsNullOrEmpty(rowStringsValues[d]))
                {
                    break;
                }
                rowGroupLevel = d;
            }

            //если количество измерений более 8-ми
            if (rowGroupLevel.HasValue)
            {
                // With more than 8 dimensions the levels shift so the deepest becomes 7: for 10
                // dimensions the shift is 7 - 9 = -2, so level 9 becomes 7 and level 2 becomes 0,
                // which is turned into null.
                if (dimensionCount > MAX_GROUP_LEVEL + 1)
                {
                    int toAdd = MAX_GROUP_LEVEL - (dimensionCount - 1);
                    rowGroupLevel = rowGroupLevel.Value + toAdd;

                    if (rowGroupLevel.Value <= 0)
                    {
                        rowGroupLevel = null;
                    }
                }
            }
            return rowGroupLevel;
        }

        //пишем ячейку: в зависимости от того, строка или число в параметре val, соответственно по-разному аттрибутируем ячейку
        private void WriteCell(bool isNumberField, int j, int rowNumber, string cellValue)
        {
            if (isNumberField)
            {
                writer.WriteLine("<c r=\"{0}{1}\">", NumberToAlphaCell(j), rowNumber);
                // Commas become dots, so a value formatted as 12,5 under a comma culture is
                // written as 12.5.
                writer.WriteLine("<v>{0}</v>", cellValue.Replace(',', '.'));
                writer.WriteLine("</c>");
            }
            else
            {
                writer.WriteLine("<c r=\"{0}{1}\" t=\"s\">", NumberToAlphaCell(j), rowNumber);
                WriteStringValue(cellValue);
                writer.WriteLine("</c>");
            }
        }

        public static void AddSharedStrings(StreamWriter writer, Dictionary<string, int> sharedStrings, int valsCount)
        {
            writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            // count is every text cell written, and uniqueCount is the number of distinct strings.
            writer.WriteLine("<sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" count=\"{0}\" uniqueCount=\"{1}\">", valsCount, sharedStrings.Count);
            foreach (string key in sharedStrings.Keys)
                writer.WriteLine("<si><t>{0}</t></si>", SecurityElement.Escape(key));
            writer.WriteLine("</sst>");
        }

        /// <summary>
        /// Номер ячейки в Цифробуквенный документации 
        /// </summary>
        /// <param name="cellNumber">Номер ячейки</param>
        public static string NumberToAlphaCell(int cellNumber)
        {
            List<char> res = new List<char>();

            do
            {
                // 0 -> A ; 25 -> Z
                int cur = cellNumber % 26;
                res.Add(Convert.ToChar(ASCII_A + cur));

                // обработка следующей цифры
                // Each higher digit is shifted down by one, which gives bijective base 26:
                // 26 -> AA, 701 -> ZZ, 702 -> AAA.
                cellNumber = cellNumber / 26 - 1;
            }
            while (cellNumber >= 0);

            // Digits come out lowest first, so the list is reversed: for 27 the loop adds B, then
            // A, giving AB.
            res.Reverse();

            return String.Join("", res);
        }

        public void AddWorkSheet1(IExcelDataRowInfos excelDataRowInfos, string title)
        {
            // A blank or whitespace-only title counts as none; any other title is trimmed first.
            string trimmedTitle = string.IsNullOrWhiteSpace(title) ? null : title.Trim();
            AddStartDocument(excelDataRowInfos, trimmedTitle);

            if (trimmedTitle != null)
            {
                AddTitle(trimmedTitle, excelDataRowInfos.ColumnsCount);
            }

            // Captions go in row 1 without a title and in row 2 with one; data starts on the next
            // row.
            int rowIndex = trimmedTitle == null ? 1 : 2;

            ColumnsCaptions(excelDataRowInfos, rowIndex);
            FillRows(excelDataRowInfos, rowIndex + 1);

            AddEndDocument(trimmedTitle, excelDataRowInfos.ColumnsCount);
        }

        private void FillRows(IExcelDataRowInfos excelDataRowInfos, int firstRow)
        {
            var endRow = excelDataRowInfos.RowCount;

            endRow += firstRow;

            // Data rows follow the caption row: from row 3 with a title, from row 2 without.
            for (int rowNumber = firstRow; rowNumber < endRow; rowNumber++)
            {
                string[] rowStringsValues = excelDataRowInfos.NextRow();

                // RowCount bounds the loop, but a null from NextRow ends it early.
                if (rowStringsValues == null)
                {
                    break;
                }

                // Rows with a group level are written hidden and collapsed at that outlineLevel;
                // rows without one stay visible.
                int? group = GroupLevel(excelDataRowInfos.DimensionCount, rowStringsValues);
                writer.WriteLine("<row r=\"{0}\" spans=\"1:{1}\"  x14ac:dyDescent=\"0.25\"{2}>",
                    rowNumber,
                    excelDataRowInfos.ColumnsCount,
                    group.HasValue
                        ? string.Format(" hidden=\"1\" collapsed=\"1\" outlineLevel = \"{0}\"", group.Value)
                        : string.Empty);

                for (int j = 0; j < excelDataRowInfos.ColumnsCount; j++)
                {
                    string cellValue = rowStringsValues[j];

                    // An empty value writes no cell at all, which leaves a gap in the row.
                    if (!string.IsNullOrEmpty(cellValue))
                    {
                        // Columns from DimensionCount on are written as inline numbers; the
                        // dimension columns before them are text.
                        bool isNumberField = j >= excelDataRowInfos.DimensionCount;
                        WriteCell(isNumberField, j, rowNumber, cellValue);
                    }
                }

                writer.WriteLine("</row>");
            }
        }

        private void ColumnsCaptions(IExcelDataRowInfos excelDataRowInfos, int beginRowWithTitle)
        {
            writer.WriteLine("<row r=\"{0}\" spans=\"1:{1}\"  x14ac:dyDescent=\"0.25\">", beginRowWithTitle, excelDataRowInfos.ColumnsCount);
            for (var j = 0; j < excelDataRowInfos.ColumnsCount; j++)
            {
                writer.WriteLine("<c r=\"{0}{1}\" t=\"s\">", NumberToAlphaCell(j), beginRowWithTitle);
                WriteStringValue(excelDataRowInfos.ColumnsCaptions[j]);
                writer.WriteLine("</c>");
            }
            writer.WriteLine("</row>");
        }

        private void AddStartDocument(IExcelDataRowInfos excelDataRowInfos, string title)
        {
            writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>");
            writer.WriteLine("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\" mc:Ignorable=\"x14ac\" xmlns:x14ac=\"http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac\">");
            // summaryBelow="0" places outline summary rows above their detail rows.
            writer.WriteLine("<sheetPr><outlinePr summaryBelow=\"0\"/></sheetPr>");
            // The used range covers the data rows plus the caption row, plus a title row if there
            // is one: 10 rows, 4 columns and a title give A1:D12.
            writer.WriteLine("<dimension ref=\"A1:{0}{1}\"/>", NumberToAlphaCell(excelDataRowInfos.ColumnsCount - 1), excelDataRowInfos.RowCount + (title == null ? 1 : 2));
            writer.WriteLine("<sheetViews>");
            writer.WriteLine("<sheetView tabSelected=\"1\" workbookViewId=\"0\">");
            writer.WriteLine("<selection activeCell=\"A1\" sqref=\"A1\"/>");
            writer.WriteLine("</sheetView>");
            writer.WriteLine("</sheetViews>");

            writer.WriteLine("<sheetFormatPr defaultRowHeight=\"{0}\" outlineLevelRow=\"2\" x14ac:dyDescent=\"0.25\"/>", DEFAULT_ROW_HEIGHT);
            writer.WriteLine("<cols>");
            // Dimension columns are 25 wide and the indicator columns after them are 12; column
            // numbers here are one-based.
            writer.WriteLine("<col min=\"1\" max=\"{0}\" width=\"25\" bestFit=\"1\" customWidth=\"1\"/>", excelDataRowInfos.DimensionCount);
            writer.WriteLine("<col min=\"{0}\" max=\"{1}\" width=\"12\" bestFit=\"1\" customWidth=\"1\"/>", excelDataRowInfos.DimensionCount + 1, excelDataRowInfos.ColumnsCount);
            writer.WriteLine("</cols>");
            writer.WriteLine("<sheetData>");
        }
    }
}
