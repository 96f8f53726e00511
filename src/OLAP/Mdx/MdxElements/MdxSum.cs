using System.Collections.Generic;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The sum of a measure over a set: Sum(set, [Measures].[measure]).
    /// </summary>
    public class MdxSum : IMdxElement
    {
        readonly IMdxElement set;
        readonly string measure;

        public MdxSum(IMdxElement set, string measure)
        {
            this.set = set;
            this.measure = measure;
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return new[] { set };
        }

        public string GetMdx()
        {
            return "Sum(" + set.GetMdx() + ", " + new MdxMeasureElement(measure).GetMdx() + ")";
        }
    }
}
