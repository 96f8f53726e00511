/*
 * Compares the whole MDX and SQL strings that MdxToSqlBuilder writes for date-range reports, then
 * checks the captions and column count it reads from the cube once the OLAP server is running.
 */
using OLAP.Mdx;
using OLAP.Mdx.MdxElements;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Exports.Excel.Tests
{
    public class MdxToSqlBuilderTests
    {
        const string Range = "{[Date].[Date].&[2026-01-01]:[Date].[Date].&[2026-01-02]}";

        /// <summary>
        /// Both endpoints match the text of Range, so the expected strings can embed Range
        /// directly.
        /// </summary>
        static MdxRangeElement DateRange()
        {
            return new MdxRangeElement("[Date].[Date].&[2026-01-01]", "[Date].[Date].&[2026-01-02]");
        }

        [Theory]
        [InlineData(false, "Sum")]
        [InlineData(true, "Avg")]
        public void GetMDXQueryGivesTheMeasureForEachDateAndItsTotalByTheRows(bool isAverage, string function)
        {
            var rows = new[] { new TypedMdxElement(new MdxHierarchy("[Shop].[City].[City].Members")), new TypedMdxElement(new MdxHierarchy("[Shop].[Shop].[Shop].Members")) };

            string mdx = new MdxToSqlBuilder().GetMDXQuery(rows, DateRange(), "Sales", "[Date].[Date]", isAverage);

            // field renames the measure, and fieldAll applies Sum or Avg to it over the whole
            // range. The columns show fieldAll for the date hierarchy and field for each date, and
            // each row hierarchy is braced and crossed with the next.
            Assert.Equal("WITH MEMBER [Measures].[field] AS [Measures].[Sales] MEMBER [Measures].[fieldAll] AS " + function + "(" + Range + ", [Measures].[field]) "
                + "SELECT {[Date].[Date] * [Measures].[fieldAll], " + Range + " * [Measures].[field]} ON COLUMNS, "
                + "NON EMPTY {[Shop].[City].[City].Members} * {[Shop].[Shop].[Shop].Members} ON ROWS FROM [Dashboard]", mdx);
        }

        [Fact]
        public void GetMDXRowCountQueryCountsTheDatesOfTheRange()
        {
            // DistinctCount over the range crossed with DayCount yields the number of date
            // columns.
            Assert.Equal("WITH MEMBER [Measures].[ColumnsDateCount] AS DistinctCount(" + Range + " * [Measures].[DayCount]) "
                + "SELECT {[Measures].[ColumnsDateCount]} ON COLUMNS FROM [Dashboard]",
                new MdxToSqlBuilder().GetMDXRowCountQuery(DateRange()));
        }

        [Fact]
        public void GetSqlCommandInsertsEachPrefixOfTheRowsLongestFirstWithNamesAndQueriesEscaped()
        {
            IMdxBuilder builder = new MdxBuilderFactory().Create().Cube("Dashboard")
                .Columns(new MdxMeasureElement("Sales"))
                .Rows(new MdxNonEmpty(new MdxHierarchy("[Shop].[City].&['s-Hertogenbosch]"), new MdxHierarchy("[Shop].[Shop].Members")));

            // The server name, a column name and the MDX each hold a character that needs
            // escaping; 2 asks for the columns date0 and date1.
            string sql = MdxToSqlBuilder.GetSqlCommand("OLAP]srv", builder, new[] { "Ci]ty", "Shop" }, 2);

            Assert.Contains("create table #olap_results\n([Ci]]ty] nvarchar(200),[Shop] nvarchar(200),date0 nvarchar(200),date1 nvarchar(200));", sql.Replace("\r", ""));
            // Singleline lets a lazy group span line breaks without running on into the next
            // insert.
            var inserts = Regex.Matches(sql, @"insert into #olap_results \((.*?)\) SELECT \*\s+FROM\s+OPENQUERY\(\[OLAP\]\]srv\],'(.*?)'\);", RegexOptions.Singleline)
                .Select(m => m.Groups[1].Value + " | " + m.Groups[2].Value).ToArray();
            // There is one insert for each prefix of the row hierarchies, longest first; the empty
            // prefix drops NON EMPTY and ON ROWS. A ] in a name is doubled, and a quote in the MDX
            // is doubled inside the OPENQUERY literal.
            Assert.Equal(new[]
            {
                "[Ci]]ty],[Shop],date0,date1 | SELECT [Measures].[Sales] ON COLUMNS, NON EMPTY [Shop].[City].&[''s-Hertogenbosch] * [Shop].[Shop].Members ON ROWS FROM [Dashboard]",
                "[Ci]]ty],date0,date1 | SELECT [Measures].[Sales] ON COLUMNS, NON EMPTY [Shop].[City].&[''s-Hertogenbosch] ON ROWS FROM [Dashboard]",
                "date0,date1 | SELECT [Measures].[Sales] ON COLUMNS FROM [Dashboard]",
            }, inserts);
            // Stripping carriage returns makes the check hold for either line ending.
            Assert.Contains("select * from #olap_results\n\torder by [Ci]]ty],[Shop];", sql.Replace("\r", ""));
        }

        [Fact]
        public void ColumnCaptionsAndColumnsCountAreReadFromTheCubeOfTheOlapConnectionString()
        {
            StandIns.StartOlap();
            var builder = new MdxToSqlBuilder();

            // Captions come from the cube as day.month.year text, and the count query gives 2 for
            // this two-day range.
            Assert.Equal(new[] { "01.01.2026", "02.01.2026" }, builder.GetMdxColumnCaptions(DateRange()));
            Assert.Equal(2, builder.GetColumnsCount(builder.GetMDXRowCountQuery(DateRange())));
        }
    }
}
