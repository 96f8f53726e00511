/*
 * Subclasses supply only the function name, and the measure stays a bare name until GetMdx wraps
 * it in MdxMeasureElement. For example, MdxSum(new MdxHierarchy("[Shop].[City].Members"), "Sales")
 * renders Sum([Shop].[City].Members, [Measures].[Sales]).
 */
using System.Collections.Generic;

namespace OLAP.Mdx.MdxElements
{
    /// <summary>
    /// An aggregate of a measure over a set: Function(set, [Measures].[measure]).
    /// </summary>
    public abstract class MdxAggregate : IMdxElement
    {
        readonly string function;
        readonly IMdxElement set;
        readonly string measure;

        protected MdxAggregate(string function, IMdxElement set, string measure)
        {
            this.function = function;
            this.set = set;
            this.measure = measure;
        }

        public IEnumerable<IMdxElement> GetChildren()
        {
            // The measure is a string, not an element, so a walk over GetChildren sees only the
            // set.
            return new[] { set };
        }

        public string GetMdx()
        {
            return function + "(" + set.GetMdx() + ", " + new MdxMeasureElement(measure).GetMdx() + ")";
        }
    }
}
