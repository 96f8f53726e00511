using System.Collections.Generic;
using System.Linq;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The members from one member to another, given by their unique names: {first:last}.
    /// </summary>
    public class MdxRangeElement : IMdxElement
    {
        readonly string firstMember;
        readonly string lastMember;

        public MdxRangeElement(string firstMember, string lastMember)
        {
            this.firstMember = firstMember;
            this.lastMember = lastMember;
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return Enumerable.Empty<IMdxElement>();
        }

        public string GetMdx()
        {
            return "{" + firstMember + ":" + lastMember + "}";
        }
    }
}
