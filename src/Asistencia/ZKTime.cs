/*
 * Reads attendance rows from the first worksheet of a spreadsheet file into a list of Marcaciones,
 * one entry per employee document number with the worked days summed. ReadExcel_DataSource walks
 * rows downward from row 2 and raises the static progress events through the CallEvent overrides
 * as it goes. The path constructor supplies the file path, and the parameterless constructor only
 * makes sure the shared export directory exists.
 */
using System;
using System.Collections.Generic;
using Hefesto.Constantes;
using Hefesto.Entities;
using System.IO;
using Hefesto.Utils;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;

namespace Exports.Excel.Asistencia
{
    public class ZKTime : IExcel
    {
        /// <summary>
        /// These events are static, so a handler attached here receives progress from every ZKTime
        /// instance until it is removed.
        /// </summary>
        public static event Globales.ProgressProcessRunInitializeEventHandler ReadFileExcelProgressProcessRunInitialize;
        public static event Globales.ProgressProcessRunChangedEventHandler ReadFileExcelProgressProcessRunChanged;
        public static event Globales.ProgressProcessRunFinalizeEventHandler ReadFileExcelProgressProcessRunFinalize;

        private int _row_ini = 14;
        private string sFont = "Verdana";
        private int iSize = 8;
        private string s_File_Excel=string.Empty;

        decimal d_Cargo;
        decimal d_Abono;
        decimal d_Saldo;

        public ZKTime()
        {
            // CreateDirectory also creates any missing parent folders; this constructor leaves the
            // file path empty.
            if (!(System.IO.Directory.Exists(Hefesto.Constantes.Globales.s_Ruta_Excel)))
                System.IO.Directory.CreateDirectory(Hefesto.Constantes.Globales.s_Ruta_Excel);
        }

        public ZKTime(string s_PathFileExcel)
        {
            // Stores the path only; nothing is checked or created until ReadExcel_DataSource runs.
            s_File_Excel = s_PathFileExcel;
        }

        /// <summary>
        /// Throws FileNotFoundException if the file is missing; an unreadable row's error also
        /// reaches the caller.
        /// </summary>
        public List<Marcaciones> ReadExcel_DataSource()
        {
            List<Marcaciones> lstMarcaciones=null;
            bool blnLecturaFinalizada;
            int itemRow=2;

            // EPPlus requires a license context before a package is created, otherwise it throws.
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            using (ExcelPackage xp = new ExcelPackage(new FileInfo(this.s_File_Excel)))
            {
                try
                {

                    // The check sits inside the try, so the FileNotFoundException passes through
                    // the rethrow while the using block still disposes the package.
                    if (File.Exists(s_File_Excel) == false)
                        throw new FileNotFoundException("Archivo no encontrado", s_File_Excel);

                    blnLecturaFinalizada = true;
                    lstMarcaciones = new List<Marcaciones>();

                    ExcelWorksheet ws = xp.Workbook.Worksheets[0];

                    //  Activa evento "Process"
                    this.CallEvent_ReadFileExcelProgressProcessRunInitialize();

                    // Because the loop is do-while, row 2 is always read once; a blank A1 only
                    // makes that single pass the last.
                    if (string.IsNullOrEmpty(Convert.ToString(ws.Cells["A1"].Value)) == true)
                        blnLecturaFinalizada = true;
                    else
                        blnLecturaFinalizada = false;

                    do
                    {
                        //  Verifica que el codigo de empleado no venga en blanco
                        if (string.IsNullOrEmpty(Convert.ToString(ws.Cells["A" + itemRow.ToString()].Value).ToString()) == true)
                            blnLecturaFinalizada = true;

                        // The row that ends the loop, the one with a blank column A, is still
                        // parsed here before the flag is checked.
                        DateTime dtFecha = Convert.ToDateTime(ws.Cells["F" + itemRow.ToString()].Value);
                        int iDias = ws.Cells["M" + itemRow.ToString()].Value.ToNullInt32();
                        // Only rows with a positive day count in column M are recorded; other rows
                        // just advance the counter.
                        if (iDias > 0)
                        {
                            int iNroDocumento = Convert.ToInt32(ws.Cells["A" + itemRow.ToString()].Value);
                            // Repeated document numbers merge: rows for 123 with M of 5 and then 3
                            // give one entry with 8 days, keeping the year, month and holidays
                            // from the first row.
                            var model = lstMarcaciones.Find(p => p.empl_vDocumento == iNroDocumento);
                            if (model != null)
                                lstMarcaciones.Find(p => p.empl_vDocumento == iNroDocumento).asis_iDias += iDias;
                            else
                                lstMarcaciones.Add(new Marcaciones()
                                {
                                    empl_vDocumento = Convert.ToInt32(ws.Cells["A" + itemRow.ToString()].Value),
                                    asis_iAnio = dtFecha.Year,
                                    asis_iDias = iDias,
                                    asis_iMes = dtFecha.Month,
                                    asis_iFeriados = Convert.ToInt32(ws.Cells["AC" + itemRow.ToString()].Value),
                                });
                        }

                        // Progress is itemRow - 2, the count of rows read so far, so after row 2
                        // it reports 1.
                        itemRow += 1;
                        
                        //  Envía resultado al evento "Process"
                        this.CallEvent_ReadFileExcelProgressProcessRunChanged(itemRow - 2);

                    } while (blnLecturaFinalizada == false);
                }
                catch
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
            return lstMarcaciones;
        }

        internal override void CallEvent_ReadFileExcelProgressProcessRunInitialize()
        {
            // Each raiser fires only when a handler is attached; Initialize passes zero for both
            // arguments.
            if (ReadFileExcelProgressProcessRunInitialize != null)
                ReadFileExcelProgressProcessRunInitialize(0, 0);
        }

        internal override void CallEvent_ReadFileExcelProgressProcessRunChanged(int pintNumberRow)
        {
            if (ReadFileExcelProgressProcessRunChanged != null)
                ReadFileExcelProgressProcessRunChanged(pintNumberRow);
        }

        internal override void CallEvent_ReadFileExcelProgressProcessRunFinalize()
        {
            if (ReadFileExcelProgressProcessRunFinalize != null)
                ReadFileExcelProgressProcessRunFinalize();
        }
    }
}
