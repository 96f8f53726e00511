using System.Collections.Generic;
using System.Linq;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The non-empty cross product of its elements: NON EMPTY a * b.
    /// </summary>
    public class MdxNonEmpty : IMdxElement
    {
        readonly IMdxElement[] elements;

        public MdxNonEmpty(params IEnumerable<IMdxElement> elements)
        {
            this.elements = elements.ToArray();
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return elements;
        }

        public string GetMdx()
        {
            return "NON EMPTY " + string.Join(" * ", elements.Select(e => e.GetMdx()));
        }
    }
}
