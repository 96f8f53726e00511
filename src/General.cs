/*
 * Declares a public class with no members in this namespace.
 */
namespace Exports.Excel
{
    public class General
    {
    }
}
