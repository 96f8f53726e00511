using OLAP.Mdx.MdxElements;

namespace OLAP.Mdx
{
    /// <summary>
    /// Builds the text of one MDX SELECT: calculated members, a column axis, an optional row axis
    /// and the cube.
    /// </summary>
    public interface IMdxBuilder
    {
        /// <summary>
        /// Row axis: its one child holds the row dimensions, in the order given to Rows.
        /// </summary>
        IMdxElement RowsGet { get; }

        IMdxBuilder Cube(string cubeName);

        IMdxBuilder With(params IMdxElement[] members);

        IMdxBuilder Columns(IMdxElement columns);

        /// <summary>
        /// Takes the children of rows as the row dimensions; they combine as a cross product.
        /// </summary>
        IMdxBuilder Rows(IMdxElement rows);

        /// <summary>
        /// Drops the last row dimension; with none left it does nothing.
        /// </summary>
        void RemoveLastRow();

        IMdxBuilder CloneWithoutRows();

        string Build();
    }
}
