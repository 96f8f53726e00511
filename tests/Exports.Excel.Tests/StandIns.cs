using Stubs;
using System;
using System.Configuration;
using System.Data.Common;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Exports.Excel.Tests
{
    /// <summary>
    /// Starts the stand-ins once for all tests, and reads sheet 1 of a written workbook back.
    /// </summary>
    static class StandIns
    {
        public const string SqlConnectionString = "Data Source=127.0.0.1,18083;Initial Catalog=Dashboard;User ID=sa;Password=x;Encrypt=false";
        public static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        static readonly Lazy<OlapServer> olap = new Lazy<OlapServer>(() => new OlapServer(
            new Uri((string)new DbConnectionStringBuilder { ConnectionString = OlapConnectionString }["Data Source"]).Port,
            "olap-data.json"));
        static readonly Lazy<SqlServer> sql = new Lazy<SqlServer>(() => new SqlServer(18083, "sql-data.csv"));

        public static string OlapConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["olap"].ConnectionString; }
        }

        public static void StartOlap()
        {
            _ = olap.Value;
        }

        public static void StartSql()
        {
            _ = sql.Value;
        }

        /// <summary>
        /// Sheet 1 with the text of each shared string in place of its index.
        /// </summary>
        public static XElement Sheet1(string xlsxPath)
        {
            using (var zip = ZipFile.OpenRead(xlsxPath))
            {
                var strings = XDocument.Load(zip.GetEntry("xl/sharedStrings.xml").Open()).Descendants(Main + "t").Select(t => t.Value).ToArray();
                var sheet = XDocument.Load(zip.GetEntry("xl/worksheets/sheet1.xml").Open()).Root;
                foreach (var v in sheet.Descendants(Main + "c").Where(c => (string)c.Attribute("t") == "s").Select(c => c.Element(Main + "v")))
                {
                    v.Value = strings[int.Parse(v.Value)];
                }
                return sheet;
            }
        }

        /// <summary>
        /// Each row as its cells, "A3=Brest C3=800": an empty cell is left out.
        /// </summary>
        public static string[] Rows(XElement sheet)
        {
            return sheet.Descendants(Main + "row")
                .Select(r => string.Join(" ", r.Elements(Main + "c").Where(c => c.Element(Main + "v") != null)
                    .Select(c => (string)c.Attribute("r") + "=" + c.Element(Main + "v").Value)))
                .ToArray();
        }
    }
}
