/*
 * Renders one calculated measure for the builder's WITH clause, which joins several with spaces.
 * For example, new MdxMember("AvgSales", new MdxAvg(set, "Sales")) gives MEMBER
 * [Measures].[AvgSales] AS Avg(set, [Measures].[Sales]).
 */
using System.Collections.Generic;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// A calculated measure of the WITH clause: MEMBER [Measures].[name] AS expression.
    /// </summary>
    public class MdxMember : IMdxElement
    {
        readonly string name;
        readonly IMdxElement expression;

        public MdxMember(string name, IMdxElement expression)
        {
            this.name = name;
            this.expression = expression;
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return new[] { expression };
        }

        public string GetMdx()
        {
            return "MEMBER " + new MdxMeasureElement(name).GetMdx() + " AS " + expression.GetMdx();
        }
    }
}
