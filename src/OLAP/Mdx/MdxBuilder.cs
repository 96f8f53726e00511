/*
 * Collects the parts of one MDX SELECT through chained calls and writes them out in Build as an
 * optional WITH, the column axis, an optional row axis and FROM [cube]. Rows keeps only the
 * children of its argument, so RowsGet and Build wrap those dimensions in MdxNonEmpty again
 * themselves.
 */
using OLAP.Mdx.MdxElements;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OLAP.Mdx
{
    class MdxBuilder : IMdxBuilder
    {
        string cube;
        List<IMdxElement> with = new List<IMdxElement>();
        IMdxElement columns;
        List<IMdxElement> rows = new List<IMdxElement>();

        public IMdxElement RowsGet
        {
            get { return new TypedMdxElement(new MdxNonEmpty(rows)); }
        }

        public IMdxBuilder Cube(string cubeName)
        {
            cube = cubeName;
            return this;
        }

        public IMdxBuilder With(params IMdxElement[] members)
        {
            with.AddRange(members);
            return this;
        }

        public IMdxBuilder Columns(IMdxElement columns)
        {
            this.columns = columns;
            return this;
        }

        public IMdxBuilder Rows(IMdxElement rows)
        {
            // A leaf such as a single MdxHierarchy has no children, so passing one alone leaves no
            // row axis at all.
            this.rows = rows.GetChildren().ToList();
            return this;
        }

        public void RemoveLastRow()
        {
            if (rows.Count > 0)
            {
                rows.RemoveAt(rows.Count - 1);
            }
        }

        public IMdxBuilder CloneWithoutRows()
        {
            // The WITH list is copied, so later With calls on the clone leave this builder alone;
            // columns is the same object in both.
            return new MdxBuilder { cube = cube, with = new List<IMdxElement>(with), columns = columns };
        }

        public string Build()
        {
            var sb = new StringBuilder();

            if (with.Count > 0)
            {
                sb.Append("WITH ").Append(string.Join(" ", with.Select(m => m.GetMdx()))).Append(' ');
            }

            sb.Append("SELECT ").Append(columns.GetMdx()).Append(" ON COLUMNS");

            if (rows.Count > 0)
            {
                sb.Append(", ").Append(new MdxNonEmpty(rows).GetMdx()).Append(" ON ROWS");
            }

            sb.Append(" FROM [").Append(cube).Append(']');
            return sb.ToString();
        }
    }
}
