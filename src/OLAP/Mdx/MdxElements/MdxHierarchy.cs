using System.Collections.Generic;
using System.Linq;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// A hierarchy, or any set of it, written as its caller names it, e.g. [Date].[Date].
    /// </summary>
    public class MdxHierarchy : IMdxElement
    {
        readonly string name;

        public MdxHierarchy(string name)
        {
            this.name = name;
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return Enumerable.Empty<IMdxElement>();
        }

        public string GetMdx()
        {
            return name;
        }
    }
}
