/*
 * Renders its elements as a comma-separated set in braces and is the base whose GetMdx MdxNonEmpty
 * overrides. The elements are copied to an array once, so a lazy sequence is read only at
 * construction. With no elements it renders {}.
 */
using System.Collections.Generic;
using System.Linq;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// A set of its elements: {a, b}.
    /// </summary>
    public class TypedMdxElement : IMdxElement
    {
        readonly IMdxElement[] elements;

        public TypedMdxElement(params IEnumerable<IMdxElement> elements)
        {
            this.elements = elements.ToArray();
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return elements;
        }

        public virtual string GetMdx()
        {
            return "{" + string.Join(", ", elements.Select(e => e.GetMdx())) + "}";
        }
    }
}
