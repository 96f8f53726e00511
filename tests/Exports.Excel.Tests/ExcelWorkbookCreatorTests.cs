using Exports.Excel.Data;
using OLAP.Mdx;
using OLAP.Mdx.MdxElements;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

namespace Exports.Excel.Tests
{
    public class ExcelWorkbookCreatorTests
    {
        static FileInfo CopyOfTemplate(string name)
        {
            // Each test copies the template to its own file name in the temp folder, so no two
            // tests write the same workbook.
            return ResourceManager.CopyResourceToFile(MdxToExcelConverter.TEMPLATE_RESOURCE, Path.Combine(Path.GetTempPath(), name));
        }

        [Fact]
        public void ATableWithoutTitleHasItsRowsRightUnderTheCaptionsAndItsDimensionEndsOnTheLastRow()
        {
            var dt = new DataTable();
            dt.Columns.Add("City");
            dt.Columns.Add("Sales", typeof(decimal));
            // The & checks that text reaches the cell unchanged through the sheet's XML.
            dt.Rows.Add("Brest & Co", 800.5m);
            dt.Rows.Add(null, 800.5m);
            FileInfo file = CopyOfTemplate("table.xlsx");

            // With no title, the caption array rather than the DataTable's column names fills row
            // 1, as Город shows, and data starts on row 2.
            ExcelWorkbookCreator.AddSheet1ToArchive(file, new DataTableExcelDataRowInfos(dt, new[] { "Город", "Sales" }, 1));

            var sheet = StandIns.Sheet1(file.FullName);
            // The null city of the second row leaves no A3 cell, so that row holds only B3.
            Assert.Equal(new[] { "A1=Город B1=Sales", "A2=Brest & Co B2=800.5", "B3=800.5" }, StandIns.Rows(sheet));
            Assert.Equal("A1:B3", (string)sheet.Descendants(StandIns.Main + "dimension").Single().Attribute("ref"));
            Assert.Empty(sheet.Descendants(StandIns.Main + "mergeCell"));
        }

        [Fact]
        public void OutlineLevelsAreShiftedDownPastEightDimensions()
        {
            var dt = new DataTable();
            for (int i = 0; i < 10; i++)
            {
                dt.Columns.Add("c" + i);
            }
            dt.Rows.Add("0", "1", "2", "3", "4", "5", "6", "7", "8", "9");
            dt.Rows.Add("0", "1", "2", null, null, null, null, null, null, "9");
            dt.Rows.Add("0", "1", null, null, null, null, null, null, null, "9");
            FileInfo file = CopyOfTemplate("deep.xlsx");

            ExcelWorkbookCreator.AddSheet1ToArchive(file, new DataTableExcelDataRowInfos(dt, dt.Columns.Cast<DataColumn>().Select(c => c.Caption).ToArray(), 9), "Deep");

            // There is one entry per row, counting the title and caption rows, and the deepest
            // level is 7, the most that Excel's outline allows.
            Assert.Equal(new[] { null, null, "7", "1", null },
                StandIns.Sheet1(file.FullName).Descendants(StandIns.Main + "row").Select(r => (string)r.Attribute("outlineLevel")));
        }

        /// <summary>
        /// The zero-based index maps to letters with no zero digit: 25 is Z, 26 wraps to AA, 676 is
        /// 26 + 25*26 giving ZA, 701 is ZZ, and 702 starts AAA.
        /// </summary>
        [Theory]
        [InlineData(0, "A")]
        [InlineData(25, "Z")]
        [InlineData(26, "AA")]
        [InlineData(676, "ZA")]
        [InlineData(701, "ZZ")]
        [InlineData(702, "AAA")]
        public void ColumnLettersCountInBijectiveBase26(int column, string letters)
        {
            Assert.Equal(letters, ExcelWriter.NumberToAlphaCell(column));
        }

        [Fact]
        public void AnUnknownResourceIsAnErrorNamingTheResourceAndTheFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "missing.xlsx");

            // xUnit's Assert.Throws matches the exact type, so this passes only if the base
            // Exception itself is thrown, not a subclass.
            var e = Assert.Throws<Exception>(() => ResourceManager.CopyResourceToFile("Exports.Excel.Resources.Missing.xlsx", path));

            Assert.Contains("Exports.Excel.Resources.Missing.xlsx", e.Message);
            Assert.Contains(path, e.Message);
        }

        [Fact]
        public void TheRowsOfTheSqlScriptAreWrittenWithTheirEmptyCells()
        {
            StandIns.StartSql();
            IMdxBuilder builder = new MdxBuilderFactory().Create().Cube("Dashboard")
                .Columns(new MdxMeasureElement("Sales"))
                .Rows(new MdxNonEmpty(new MdxHierarchy("[Shop].[City].[City].Members"), new MdxHierarchy("[Shop].[Shop].[Shop].Members")));
            string script = MdxToSqlBuilder.GetSqlCommand("OLAP", builder, new[] { "City", "Shop" }, 2);
            FileInfo file = CopyOfTemplate("sql.xlsx");

            using (var connection = new SqlConnection(StandIns.SqlConnectionString))
            using (var command = new SqlCommand(script, connection))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // With the title Sales on row 1 and the captions on row 2, data starts on row
                    // 3 in the rows expected below.
                    ExcelWorkbookCreator.AddSheet1ToArchive(file, new SqlProviderExcelDataRowInfos(reader, new[] { "City", "Shop", "01.01", "02.01" }, 2), "Sales");
                }
            }

            var sheet = StandIns.Sheet1(file.FullName);
            // Empty fields arrive as NULL and write no cell, so row 3 has no B3 and row 4 has no
            // D4.
            Assert.Equal(new[]
            {
                "A1=Sales",
                "A2=City B2=Shop C2=01.01 D2=02.01",
                "A3=Brest C3=800 D3=12",
                "A4=Brest B4=Fortress C4=800",
                "A5=Minsk C5=2150.96 D5=55",
            }, StandIns.Rows(sheet));
            // The dimension runs from A1 to the last caption column and the last written row, the
            // title row included.
            Assert.Equal("A1:D5", (string)sheet.Descendants(StandIns.Main + "dimension").Single().Attribute("ref"));
        }
    }
}
