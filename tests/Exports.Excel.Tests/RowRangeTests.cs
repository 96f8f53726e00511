/*
 * Checks shifting, value equality and argument checks for RowRange, which holds a dimension index
 * plus a start and end row, and checks the ranges DataTableGroupGenerator builds from a table.
 */
using System;
using System.Data;
using Xunit;

namespace Exports.Excel.Tests
{
    public class RowRangeTests
    {
        [Fact]
        public void ShiftKeepsTheLengthAndANegativeShiftStopsAtRowZero()
        {
            // Dimension 1 over rows 2 to 5; Length is 5 - 2 = 3.
            var range = new RowRange(1, 2, 5);

            range.ShiftOn(3);
            Assert.Equal("1(5:8)", range.ToString());

            // Shifting 5:8 by -9 would start at -4, so the start stops at 0 and the end moves to
            // keep the length 3.
            range.ShiftOn(-9);
            Assert.Equal(new RowRange(1, 0, 3), range);
            Assert.Equal(3, range.Length);
        }

        [Fact]
        public void RangesAreEqualByDimensionAndRows()
        {
            Assert.True(new RowRange(1, 2, 5) == new RowRange(1, 2, 5));
            Assert.True(new RowRange(1, 2, 5) != new RowRange(2, 2, 5));
            // Comparisons with null go through the operators without throwing.
            Assert.True(new RowRange(1, 2, 5) != null);
            Assert.True((RowRange)null == null);
            Assert.Equal(new RowRange(1, 2, 5).GetHashCode(), new RowRange(1, 2, 5).GetHashCode());
        }

        [Fact]
        public void NestedGroupsStayInsideTheirParentRange()
        {
            var dt = new DataTable();
            dt.Columns.Add("City");
            dt.Columns.Add("Shop");
            dt.Columns.Add("Product");
            dt.Rows.Add("Brest", "Fortress", "Bread");
            dt.Rows.Add("Brest", "Mall", "Milk");
            dt.Rows.Add("Minsk", "Fortress", "Bread");
            dt.Rows.Add("Minsk", "Nemiga", "Milk");

            // Each city's shop ranges come before the city's own range, and Fortress gets a
            // separate range under each city instead of one spanning both.
            Assert.Equal(new[] { "2(1:1)", "2(2:2)", "1(1:2)", "2(3:3)", "2(4:4)", "1(3:4)" },
                Array.ConvertAll(DataTableGroupGenerator.Generate(dt, 3), r => r.ToString()));
        }

        [Fact]
        public void ArgumentsAreChecked()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new RowRange(-1, 0, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => new RowRange(0, -1, 1));
            // An end before the start throws the base Exception type, which Assert.Throws matches
            // exactly.
            Assert.Throws<Exception>(() => new RowRange(0, 2, 1));
        }
    }
}
