/*
 * Writes sheet data and shared strings into an existing .xlsx file, which is a zip package. The
 * worksheet part is written first because ExcelWriter gathers the shared strings while it writes
 * cells. That table and the total string count then go into the shared strings part. Each part
 * replaces any entry already stored under the same path.
 */
using Exports.Excel.Data;
using NLog;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Exports.Excel
{
    public class ExcelWorkbookCreator
    {
        static Logger logger = LogManager.GetLogger(typeof(ExcelWorkbookCreator).Name);

        public class ArchivePathes
        {
            public static string WORKSHEET1 = "xl/worksheets/sheet1.xml";
            public static string SHARED_STRINGS = "xl/sharedStrings.xml";
        }

        public static void AddSheet1ToArchive(FileInfo toFile, IExcelDataRowInfos excelDataRowInfos, string title = null)
        {
            // The file is opened in place for update, so it must already exist as a zip archive,
            // such as the copied template.
            using (FileStream fs = new FileStream(toFile.FullName, FileMode.Open))
            using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Update, false, Encoding.UTF8))
            {
                Dictionary<string, int> sharedStrings;
                int valsCount;

                using (var sw = new StreamWriter(CreateZipEntry(archive, ArchivePathes.WORKSHEET1).Open()))
                {
                    logger.Info("Запись в эксель");

                    var writer = new ExcelWriter(sw);
                    writer.AddWorkSheet1(excelDataRowInfos, title);

                    logger.Info("Лист 1 записан");

                    // Read only after AddWorkSheet1 has finished, when the table and count are
                    // complete.
                    valsCount = writer.ValsCount;
                    sharedStrings = writer.SharedStrings;
                }

                using (var sw = new StreamWriter(CreateZipEntry(archive, ArchivePathes.SHARED_STRINGS).Open()))
                {
                    logger.Info("Запись строк");

                    ExcelWriter.AddSharedStrings(sw, sharedStrings, valsCount);
                }
            }
        }

        private static ZipArchiveEntry CreateZipEntry(ZipArchive archive, string entryName)
        {
            // Deleting first keeps one entry per path, since CreateEntry would otherwise add a
            // second entry with the same name.
            ZipArchiveEntry e = archive.GetEntry(entryName);
            if (e != null)
            {
                e.Delete();
            }
            e = archive.CreateEntry(entryName);
            return e;
        }
    }
}
