namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// The average of a measure over a set: Avg(set, [Measures].[measure]).
    /// </summary>
    public class MdxAvg : MdxAggregate
    {
        public MdxAvg(IMdxElement set, string measure)
            : base("Avg", set, measure)
        {
        }
    }
}
