/*
 * Joins two parts with the MDX cross-join operator and adds no braces or NON EMPTY, e.g.
 * [Shop].[City].Members * [Date].[Date].Members. Nesting one inside another gives longer chains
 * such as a * b * c.
 */
using System.Collections.Generic;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The cross product of two parts: first * second.
    /// </summary>
    public class UnionMdxElement : IMdxElement
    {
        readonly IMdxElement first;
        readonly IMdxElement second;

        public UnionMdxElement(IMdxElement first, IMdxElement second)
        {
            this.first = first;
            this.second = second;
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return new[] { first, second };
        }

        public string GetMdx()
        {
            return first.GetMdx() + " * " + second.GetMdx();
        }
    }
}
