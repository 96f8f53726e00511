/*
 * Abstract base declaring the three progress raisers that ZKTime overrides; because they are
 * internal, they can only be overridden and called inside this assembly.
 */
namespace Exports.Excel
{
    public abstract class IExcel
    {
        #region <-- ZKTime -->

        internal abstract void CallEvent_ReadFileExcelProgressProcessRunInitialize();
        internal abstract void CallEvent_ReadFileExcelProgressProcessRunChanged(int pintNumberRow);
        internal abstract void CallEvent_ReadFileExcelProgressProcessRunFinalize();

        #endregion <-- ZKTime -->
    }
}
