using System.Collections.Generic;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The average of a measure over a set: Avg(set, [Measures].[measure]).
    /// </summary>
    public class MdxAvg : IMdxElement
    {
        readonly IMdxElement set;
        readonly string measure;

        public MdxAvg(IMdxElement set, string measure)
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
            return "Avg(" + set.GetMdx() + ", " + new MdxMeasureElement(measure).GetMdx() + ")";
        }
    }
}
