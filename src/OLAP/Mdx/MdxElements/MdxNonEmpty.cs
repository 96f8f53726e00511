using System.Collections.Generic;
using System.Linq;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The non-empty cross product of its elements: NON EMPTY a * b.
    /// </summary>
    public class MdxNonEmpty : TypedMdxElement
    {
        public MdxNonEmpty(params IEnumerable<IMdxElement> elements)
            : base(elements)
        {
        }

        public override string GetMdx()
        {
            return "NON EMPTY " + string.Join(" * ", GetChildren().Select(e => e.GetMdx()));
        }
    }
}
