/*
 * Runs MdxToExcelConverter against the OLAP server started by StandIns, then reads the written
 * workbook back as cell text. The tests cover three cases: a titled sheet built from several
 * queries, a null result when a query or path fails, and subtotal rows with outline levels built
 * from one builder. Each test subscribes to Converted before converting, so it can check the
 * single event raised alongside the returned path.
 */
using OLAP.Mdx;
using OLAP.Mdx.MdxElements;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Exports.Excel.Tests
{
    public class MdxToExcelConverterTests
    {
        const string ByShop = "SELECT {[Measures].[Sales], [Measures].[Orders]} ON COLUMNS, NON EMPTY [Shop].[City].[City].Members * [Shop].[Shop].[Shop].Members ON ROWS FROM [Dashboard]";
        const string Total = "SELECT {[Measures].[Sales], [Measures].[Orders]} ON COLUMNS FROM [Dashboard]";

        /// <summary>
        /// xUnit builds a new instance for each test, but StartOlap starts the server only on its
        /// first call, so all tests share one server.
        /// </summary>
        public MdxToExcelConverterTests()
        {
            StandIns.StartOlap();
        }

        [Fact]
        public async Task QueriesAreMergedSortedWithTheGrandTotalLastAndWrittenUnderTheTitle()
        {
            // Keys name the row dimensions by position; without this map the sheet keeps the
            // dimention0 and dimention1 captions, as the builder test shows.
            var headers = new Dictionary<string, string> { { "dimention0", "City" }, { "dimention1", "Shop" } };
            var converter = new MdxToExcelConverter(StandIns.OlapConnectionString, new[] { ByShop, Total },
                Path.Combine(Path.GetTempPath(), "merged"), "Sales", headers);
            var converted = new List<MdxToExcelConverterConvertedArgs>();
            converter.Converted += (sender, e) => converted.Add(e);

            string path = await converter.ConvertAsync();

            Assert.Equal(Path.Combine(Path.GetTempPath(), "merged.xlsx"), path);
            Assert.True(converted.Single().IsSuccess);
            Assert.Equal(path, converted.Single().FilePath);
            var sheet = StandIns.Sheet1(path);
            // Rows are ordered by city then shop, with the total query's row last: 800 + 950.5 +
            // 1200.46 = 2950.96 and 12 + 25 + 30 = 67. Row 1 holds the title and row 2 the
            // captions.
            Assert.Equal(new[]
            {
                "A1=Sales",
                "A2=City B2=Shop C2=Sales D2=Orders",
                "A3=Brest B3=Fortress C3=800 D3=12",
                "A4=Minsk B4=Central C4=950.5 D4=25",
                "A5=Minsk B5=Nemiga C5=1200.46 D5=30",
                "A6=ИТОГО : C6=2950.96 D6=67",
            }, StandIns.Rows(sheet));
            // The title cell spans one column for each of the two dimensions and two measures.
            Assert.Equal("A1:D1", (string)sheet.Descendants(StandIns.Main + "mergeCell").Single().Attribute("ref"));
        }

        /// <summary>
        /// The first query names a measure the cube lacks, so it fails while querying; the second
        /// names a folder that does not exist, so it fails while writing.
        /// </summary>
        [Theory]
        [InlineData("SELECT [Measures].[Unknown] ON COLUMNS FROM [Dashboard]", "unknown")]
        [InlineData(Total, "no-such-folder/total")]
        public async Task AFailingQueryOrABadFileNameGivesNoFile(string query, string filename)
        {
            var converter = new MdxToExcelConverter(StandIns.OlapConnectionString, new[] { query }, Path.Combine(Path.GetTempPath(), filename));
            var converted = new List<MdxToExcelConverterConvertedArgs>();
            converter.Converted += (sender, e) => converted.Add(e);

            // Either failure gives a null path and a single failed Converted event, and leaves no
            // file behind.
            Assert.Null(await converter.ConvertAsync());
            Assert.False(converted.Single().IsSuccess);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), filename + ".xlsx")));
        }

        [Fact]
        public void ABuilderGivesSubtotalRowsWithTheirDetailRowsGroupedUnderThem()
        {
            IMdxBuilder builder = new MdxBuilderFactory().Create().Cube("Dashboard")
                .Columns(new TypedMdxElement(new MdxMeasureElement("Sales"), new MdxMeasureElement("Orders")))
                .Rows(new MdxNonEmpty(new MdxHierarchy("[Shop].[City].[City].Members"), new MdxHierarchy("[Shop].[Shop].[Shop].Members")));

            string path = new MdxToExcelConverter(StandIns.OlapConnectionString, builder, Path.Combine(Path.GetTempPath(), "subtotals")).Convert();

            var sheet = StandIns.Sheet1(path);
            // With no title, the captions sit in row 1. Each city gets a subtotal row above its
            // shops: Minsk has 950.5 + 1200.46 = 2150.96 and 25 + 30 = 55.
            Assert.Equal(new[]
            {
                "A1=dimention0 B1=dimention1 C1=Sales D1=Orders",
                "A2=Brest C2=800 D2=12",
                "A3=Brest B3=Fortress C3=800 D3=12",
                "A4=Minsk C4=2150.96 D4=55",
                "A5=Minsk B5=Central C5=950.5 D5=25",
                "A6=Minsk B6=Nemiga C6=1200.46 D6=30",
                "A7=ИТОГО : C7=2950.96 D7=67",
            }, StandIns.Rows(sheet));
            // Only detail rows carry outline level 1, which folds them under their subtotal; the
            // caption, subtotal and total rows have none.
            Assert.Equal(new[] { null, null, "1", null, "1", "1", null },
                sheet.Descendants(StandIns.Main + "row").Select(r => (string)r.Attribute("outlineLevel")));
        }
    }
}
