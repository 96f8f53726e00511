namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The sum of a measure over a set: Sum(set, [Measures].[measure]).
    /// </summary>
    public class MdxSum : MdxAggregate
    {
        public MdxSum(IMdxElement set, string measure)
            : base("Sum", set, measure)
        {
        }
    }
}
