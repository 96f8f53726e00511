/*
 * Exports the results of one or more MDX queries to an .xlsx file. Convert runs the queries in
 * order and merges their cell sets in a DataTableBuilder. It then writes the template resource to
 * the target path and fills that file's first sheet from the sorted table. It returns the file's
 * full path, or null when the name is unusable, nothing could be built, or a step throws.
 * ConvertAsync runs the same work on a task and raises Converted with the outcome.
 */
using Dashboard.OLAP.DAL;
using Microsoft.AnalysisServices.AdomdClient;
using Exports.Excel.Data;
using OLAP.Mdx;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Exports.Excel
{
    public class MdxToExcelConverter
    {
        public const string EXCEL_FILE_EXTENSION = ".xlsx";
        public const string TEMPLATE_RESOURCE = "Exports.Excel.Resources.Template.xlsx";
        IMdxBuilder baseBuilder;
        FileInfo fileInfo;
        string olapConnectionString;
        Dictionary<string, string> columnHeders;
        string title;
        /// <summary>
        /// Queries in run order; the first one with dimensions and indicators fixes the table's
        /// columns.
        /// </summary>
        string[] querys;

        public event MdxToExcelConverterConvertedHandler Converted;

        private void OnConverted(bool isSuccess, string fileFullPath)
        {
            var e = new MdxToExcelConverterConvertedArgs(isSuccess, fileFullPath);

            // Handlers run on the thread that called OnConverted, which for ConvertAsync is the
            // task's thread.
            if (Converted != null)
            {
                Converted(this, e);
            }
        }

        public MdxToExcelConverter(string olapConnectionString, string[] querys, string filename = null, string title = null, Dictionary<string, string> columnHeaders = null)
        {
            this.olapConnectionString = olapConnectionString;
            this.querys = querys;
            this.fileInfo = CreateFileName(filename);
            this.columnHeders = columnHeaders;
            this.title = title;
        }

        /// <summary>
        /// Runs the builder's query and one query per shorter prefix of its rows, for the subtotals.
        /// </summary>
        public MdxToExcelConverter(string olapConnectionString, IMdxBuilder builder, string filename = null, string title = null, Dictionary<string, string> columnHeaders = null)
            : this(olapConnectionString, MdxBuilderSummaryCreator.CreateSummaryRequests(builder), filename, title, columnHeaders)
        {
            this.baseBuilder = builder;
        }

        public Task<string> ConvertAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Success is judged only by a non-null path, since Convert signals failure by
                // returning null.
                string result = Convert();
                OnConverted(result != null, result);
                return result;
            });
        }

        public string Convert()
        {
            string result = null;

            if (CheckFileName(fileInfo))
            {
                try
                {
                    DataTableBuilder tableBuilder = new DataTableBuilder();

                    foreach (var query in querys)
                    {
                        CellSet cs = CellSetGetter.Get(query, olapConnectionString);
                        // A cell set that Add rejects contributes no rows, and the loop goes on
                        // with the next query.
                        tableBuilder.Add(cs);
                    }

                    tableBuilder.ColumnHeaders = columnHeders;

                    var dt = tableBuilder.Build();

                    // dt is null when no cell set had both dimensions and indicators, and then no
                    // file is written.
                    if (dt != null)
                    {
                        FileInfo file = ResourceManager.CopyResourceToFile(TEMPLATE_RESOURCE, fileInfo.FullName);
                        string[] captions = dt.Columns.Cast<DataColumn>().Select(c => c.Caption).ToArray();
                        // The dimension count tells the sheet writer where text columns end and
                        // number columns begin.
                        ExcelWorkbookCreator.AddSheet1ToArchive(file, new DataTableExcelDataRowInfos(dt, captions, tableBuilder.DimentionsCount), title);
                        result = file.FullName;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are printed to the console, and the method returns null.
                    Console.WriteLine(ex);
                }
            }

            return result;
        }

        private bool CheckFileName(FileInfo fi)
        {
            // A name with no base part fails here: a null filename becomes ".xlsx", whose name
            // without extension is empty.
            return fi.Directory.Exists && !String.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(fi.Name));
        }

        private FileInfo CreateFileName(string filename)
        {
            // The extension check is case-sensitive: "report.XLSX" becomes "report.XLSX.xlsx", and
            // "report.xls" becomes "report.xls.xlsx".
            if (!Path.HasExtension(filename) || (Path.GetExtension(filename) != EXCEL_FILE_EXTENSION))
            {
                filename += EXCEL_FILE_EXTENSION;
            }

            return new FileInfo(filename);
        }
    }

    public class MdxToExcelConverterConvertedArgs : EventArgs
    {
        public readonly bool IsSuccess;
        public readonly string FilePath;

        public MdxToExcelConverterConvertedArgs(bool isSuccess, string fileFullPath)
        {
            IsSuccess = isSuccess; FilePath = fileFullPath;
        }
    }
}
