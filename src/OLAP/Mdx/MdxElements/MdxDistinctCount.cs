using System.Collections.Generic;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The count of the distinct tuples of a set: DistinctCount(set).
    /// </summary>
    public class MdxDistinctCount : IMdxElement
    {
        readonly IMdxElement set;

        public MdxDistinctCount(IMdxElement set)
        {
            this.set = set;
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return new[] { set };
        }

        public string GetMdx()
        {
            return "DistinctCount(" + set.GetMdx() + ")";
        }
    }
}
