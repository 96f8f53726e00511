/*
 * Turns a bare measure name into a member of the Measures dimension, and the aggregate and member
 * elements build their measure references through it; it has no children.
 */
using System.Collections.Generic;
using System.Linq;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// A measure by its name: [Measures].[name].
    /// </summary>
    public class MdxMeasureElement : IMdxElement
    {
        readonly string name;

        public MdxMeasureElement(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Lets a plain string stand wherever an MdxMeasureElement is expected: MdxMeasureElement m
        /// = "Orders"; renders [Measures].[Orders].
        /// </summary>
        public static implicit operator MdxMeasureElement(string name)
        {
            return new MdxMeasureElement(name);
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            return Enumerable.Empty<IMdxElement>();
        }

        public string GetMdx()
        {
            return "[Measures].[" + name + "]";
        }
    }
}
