using Microsoft.AnalysisServices.AdomdClient;

namespace Dashboard.OLAP.DAL
{
    /// <summary>
    /// Runs MDX queries on an OLAP server.
    /// </summary>
    public static class MdxExecutor
    {
        /// <summary>
        /// Runs one MDX query on a connection of its own and returns its CellSet.
        /// </summary>
        public static CellSet RunMdx(string mdx, string connectionString)
        {
            using (var connection = new AdomdConnection(connectionString))
            using (var command = new AdomdCommand(mdx, connection))
            {
                connection.Open();
                return command.ExecuteCellSet();
            }
        }
    }
}
