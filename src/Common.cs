/*
 * Declares an internal class that has only an empty parameterless constructor.
 */
namespace Exports.Excel
{
    class Common
    {
        public Common()
        {

        }
    }
}
