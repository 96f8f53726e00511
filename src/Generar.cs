/*
 * Holds a single private static helper that releases a COM object, shows an error dialog if the
 * release throws, and then forces a garbage collection.
 */
using System;
using Hefesto.Constantes;
using Hefesto.Entities;
using Hefesto.Utils;
using System.Runtime.InteropServices;

namespace Exports.Excel
{
    public class Generar
    {
        private static void releaseObject(object obj)
        {
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                SysDialogs.ShowErrorMessage("Exception Occured while releasing object " + ex.ToString());
            }
            finally
            {
                // Runs whether or not the release failed.
                GC.Collect();
            }
        }
    }
}
