/*
 * Runs an MDX query on the given OLAP connection through MdxExecutor and returns its cell set as
 * is.
 */
using Dashboard.OLAP.DAL;
using Microsoft.AnalysisServices.AdomdClient;

namespace Exports.Excel
{
    static class CellSetGetter
    {
        public static CellSet Get(string mdxQuery, string olapConnectionString)
        {
            return MdxExecutor.RunMdx(mdxQuery, olapConnectionString);
        }
    }
}
