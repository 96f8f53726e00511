namespace Exports.Excel
{
    /// <summary>
    /// Conversion event handler
    /// </summary>
    public delegate void MdxToExcelConverterConvertedHandler(object sender, MdxToExcelConverterConvertedArgs args);
}
