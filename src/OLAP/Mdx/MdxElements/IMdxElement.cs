using System.Collections.Generic;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// A part of an MDX query that renders its own text.
    /// </summary>
    public interface IMdxElement
    {
        IEnumerable<IMdxElement> GetChildren();

        string GetMdx();
    }
}
