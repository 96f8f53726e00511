/*
 * Turns a sorted table into nested row ranges, one per distinct value of each dimension column but
 * the last, for outlining. FindGroups recurses: inside the parent range it groups rows by the
 * current dimension and handles each group before adding it, so deeper ranges precede their parent
 * in the result. Rows whose next dimension is null are left out, so a range covers only the more
 * detailed rows under its value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Exports.Excel
{
    static class DataTableGroupGenerator
    {
        public static RowRange[] Generate(DataTable dt, int dimension)
        {
            var result = new List<RowRange>();
            FindGroups(dt, dimension, result);
            return result.ToArray();
        }

        private static void FindGroups(DataTable dt, int dimCount, List<RowRange> result, int currentDim = 0, RowRange testRange = null)
        {
            if (testRange == null)
            {
                // Ranges hold row indexes shifted by one, so the default range from 0 to the row
                // count spans every row.
                testRange = new RowRange(0, 0, dt.Rows.Count);
            }

            // With one dimension or none, nothing is grouped and the result is empty.
            if (currentDim < dimCount - 1)
            {
                var rr =
                    dt
                    .AsEnumerable()
                    .Where(r => dt.Rows.IndexOf(r) + 1 >= testRange.FirstRow && dt.Rows.IndexOf(r) + 1 <= testRange.LastRow)
                    .Where(r => !(r[currentDim + 1] is DBNull))
                    .GroupBy(r => r[currentDim])
                    .Select(d => new RowRange(currentDim + 1, dt.Rows.IndexOf(d.First()) + 1, dt.Rows.IndexOf(d.Last()) + 1))
                    .ToArray();

                foreach (var range in rr)
                {
                    FindGroups(dt, dimCount, result, currentDim + 1, range);
                    result.Add(range);
                }
            }
        }
    }
}
