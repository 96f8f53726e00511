// Example caller of the library: converts a query with subtotals by city and shop to an .xlsx,
// on the OLAP server of the "olap" connection string in App.config, and prints the file's path.
using Exports.Excel;
using OLAP.Mdx;
using OLAP.Mdx.MdxElements;
using System;
using System.Collections.Generic;
using System.Configuration;

class Program
{
    static void Main(string[] args)
    {
        IMdxBuilder builder = new MdxBuilderFactory().Create()
            .Cube("Dashboard")
            .Columns(new TypedMdxElement(new MdxMeasureElement("Sales"), new MdxMeasureElement("Orders")))
            .Rows(new MdxNonEmpty(new MdxHierarchy("[Shop].[City].[City].Members"), new MdxHierarchy("[Shop].[Shop].[Shop].Members")));
        var headers = new Dictionary<string, string> { { "dimention0", "City" }, { "dimention1", "Shop" } };

        var converter = new MdxToExcelConverter(ConfigurationManager.ConnectionStrings["olap"].ConnectionString,
            builder, args.Length > 0 ? args[0] : "sales", "Sales by city and shop", headers);
        Console.WriteLine(converter.Convert() ?? "The conversion failed.");
    }
}
