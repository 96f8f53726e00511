using Hefesto.Constantes;
using Hefesto.Utils;

namespace Exports.Excel
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class General
    {
    }
}
