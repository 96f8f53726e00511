/*
 * Builds the MDX queries for subtotals from one builder: the full query and one for each shorter
 * prefix of its row elements. The row elements are the children of the first child of the
 * builder's rows. Each query comes from a copy of the builder without rows, given the first k
 * elements wrapped in MdxNonEmpty. The list is reversed so the full query comes first.
 */
using Dashboard.OLAP.DAL;
using OLAP.Mdx;
using OLAP.Mdx.MdxElements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Exports.Excel
{
    class MdxBuilderSummaryCreator
    {
        //СОЗДАЕМ ПРОМЕЖУТОЧНЫХ ИТОГОВ
        public static string[] CreateSummaryRequests(IMdxBuilder builder)
        {
            IMdxBuilder clone;

            IMdxElement[] rows = builder
                                    .RowsGet
                                    .GetChildren()
                                    .ElementAt(0)
                                    .GetChildren()
                                    .ToArray();

            var list = new List<string>(rows.Length);
            var tmpRows = new List<IMdxElement>();

            // With no row elements, no query is built and an empty array is returned.
            if (rows.Length != 0)
            {
                for (var i = 0; i <= rows.Length; i++)
                {
                    clone = builder.CloneWithoutRows();
                    // The first pass adds no rows, so its query yields a cell set without
                    // dimensions.
                    if (tmpRows.Count > 0)
                    {
                        clone.Rows(new MdxNonEmpty(tmpRows.ToArray()));
                    }
                    list.Add(clone.Build());

                    // With N row elements the loop makes N + 1 queries, for prefixes 0 to N.
                    if (tmpRows.Count >= rows.Length)
                    {
                        break;
                    }
                    tmpRows.Add(rows[tmpRows.Count]);
                }
            }
            // With 2 row elements, [no rows, r0, r0 r1] becomes [r0 r1, r0, no rows]; the full
            // query has to come first because the first usable result fixes the table columns.
            list.Reverse();
            return list.ToArray();
        }
    }
}
