/*
 * Creates an empty MdxBuilder, the only way to get one outside its assembly.
 */
namespace OLAP.Mdx
{
    public class MdxBuilderFactory
    {
        public IMdxBuilder Create()
        {
            return new MdxBuilder();
        }
    }
}
