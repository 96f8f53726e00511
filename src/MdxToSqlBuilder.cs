using Microsoft.AnalysisServices.AdomdClient;
using Dashboard.OLAP.DAL;
using OLAP.Mdx;
using OLAP.Mdx.MdxElements;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Exports.Excel
{
    /// <summary>
    /// Класс, отвечающий за построение команды MDX и определение ее параметров
    /// </summary>
    public class MdxToSqlBuilder
    {

        private static readonly string fieldMember = "field";
        private static readonly string fieldAllMember = "fieldAll";

        /// <summary>
        /// Построение информации о колонках, которые необходимо запросить.
        /// Получение заголовков колонок диапазона дат вместе с мерой "DayCount",
        /// отвечающей количеству дней.
        /// </summary>
        /// <returns>список заголовков колонок</returns>
        public List<string> GetMdxColumnCaptions(MdxRangeElement dateRange)
        {
            var b = getBuilder();
            b.Cube("Dashboard")
                .Columns(new UnionMdxElement(dateRange, new MdxMeasureElement("DayCount")));
            string mdxQuery = b.Build();
            return GetColumnCaptions(mdxQuery);
        }

        private IMdxBuilder getBuilder()
        {
            return new MdxBuilderFactory().Create();
        }

        private List<string> GetColumnCaptions(string mdxQuery)
        {
            // Captions come from the first member of each tuple on the column axis, one per
            // column, in axis order.
            TupleCollection tuples = MdxExecute(mdxQuery).Axes[0].Set.Tuples;
            List<string> res = new List<string>();
            for (int i = 0; i < tuples.Count; i++)
            {
                res.Add(tuples[i].Members[0].Caption);
            }
            return res;
        }

        /// <summary>
        /// Создание запроса для выполнения на сервере.
        /// Запрос представляет из себя многократную вставку в созданную временную таблицу, которя удаляется в конце запроса.
        /// Для того, чтобы upd иметь возможность производить выборки <see cref="Microsoft.AnalysisServices.AdomdClient.AdomdDataReader"/>,
        /// была разработана последовательность действий,
        /// которая позволяет получить данные и перенести в временную таблицу
        /// </summary>
        /// <param name="adomdDbName">имя олап базы</param>
        /// <param name="builder">IMdxBuilder строитель команды</param>
        /// <param name="measureColumnCaptions">массив строк, содержащий ракурсы ( выбираются из олап кубика)</param>
        /// <param name="dateColumnsCount">количество даты, которые попали в отчет</param>
        /// <returns></returns>
        public static string GetSqlCommand(string adomdDbName,
            IMdxBuilder builder,
            string[] measureColumnCaptions, int dateColumnsCount)
        {
            var fieldType = " nvarchar(200)";
            List<string> dateColumns = new List<string>();

            for (int j = 0; j < dateColumnsCount; j++)
            {
                dateColumns.Add("date" + j);
            }
            // With two dates this gives "date0 nvarchar(200),date1 nvarchar(200)"; the trailing
            // type is added because Join only puts it between names.
            string allDateColumnNames = string.Join(fieldType + ",", dateColumns) + fieldType;
            string selectedDateColumnNames = string.Join(
                ",", dateColumns);
            var sqlBuilder = new StringBuilder();


            sqlBuilder.Append($@"BEGIN TRY  
create table #olap_results
(");
            // Measure columns come first and date columns last, matching the column order each
            // OPENQUERY result is expected to have.
            for (int i = 0; i < measureColumnCaptions.Length; i++)
            {
                sqlBuilder.Append(QuoteName(measureColumnCaptions[i]) + fieldType + ",");
            }
            sqlBuilder.Append(allDateColumnNames);
            sqlBuilder.Append(");");

            // One insert per prefix length, from all measure columns down to none, so the same
            // rows come back at every level of detail; builder must hold one row set per caption,
            // since each pass removes its last row.
            for (int i = measureColumnCaptions.Length; i >= 0; i--)
            {
                sqlBuilder.Append("insert into #olap_results (");
                for (int j = 0; j < i; j++)
                {
                    sqlBuilder.Append(QuoteName(measureColumnCaptions[j]) + ",");
                }
                sqlBuilder.Append(selectedDateColumnNames);
                sqlBuilder.Append(")");

                sqlBuilder.Append(string.Format(@" SELECT *
FROM 
OPENQUERY([{0}],", EscapeBrackets(adomdDbName)));

                // Build before RemoveLastRow: this pass's query must still include the row that
                // the next, shorter pass drops.
                var mdx = builder.Build();
                builder.RemoveLastRow();
                // The query sits inside a quoted string literal, so single quotes are doubled; a
                // null query becomes an empty literal.
                sqlBuilder.Append("'" + (mdx == null ? null : mdx.Replace("'", "''")) + "');");
            }
            sqlBuilder.Append(@"

select * from #olap_results
	order by ");
            // Sorting by every measure column brings each detail row next to its subtotal rows,
            // which hold nulls in the columns they omit.
            sqlBuilder.Append(string.Join(",", measureColumnCaptions.Select(c => QuoteName(c))) + ";");
            //обработка ошибок
            sqlBuilder.Append(@"end try
begin catch
	SELECT  
		ERROR_NUMBER() AS ErrorNumber  
		,ERROR_SEVERITY() AS ErrorSeverity  
		,ERROR_STATE() AS ErrorState  
		,ERROR_PROCEDURE() AS ErrorProcedure  
		,ERROR_LINE() AS ErrorLine  
		,ERROR_MESSAGE() AS ErrorMessage;
	end catch

drop table #olap_results;");


            return sqlBuilder.ToString();
        }

        private static string EscapeBrackets(string value)
        {
            // Doubling closing brackets keeps a name with "]" from ending a bracketed identifier
            // early.
            return value == null ? null : value.Replace("]", "]]");
        }

        private static string QuoteName(string name)
        {
            return "[" + EscapeBrackets(name) + "]";
        }

        /// <summary>
        /// Низкоуровневый запрос, для получения количества даты
        /// </summary>
        /// <param name="dateRange">дата, которая выбрана фронт-енд пользователя</param>
        /// <returns></returns>
        public string GetMDXRowCountQuery(MdxRangeElement dateRange)
        {
            var allBuilder = getBuilder();
            allBuilder
                .With(new MdxMember("ColumnsDateCount",
                    new MdxDistinctCount(new UnionMdxElement(dateRange,
                        new MdxMeasureElement("DayCount")))))
                .Cube("Dashboard")
                .Columns(new TypedMdxElement(new MdxMeasureElement[] { "ColumnsDateCount" }));
            return allBuilder.Build();
        }

        public int GetColumnsCount(string mdxQuery)
        {
            // Assumes the first cell holds an int; an empty or differently typed cell throws here.
            return (int)MdxExecute(mdxQuery).Cells[0].Value;
        }

        /// <summary>
        /// Создание mdx команды, которая возвращает данные, которые потом подставятся в временную таблицу
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="dateRange"></param>
        /// <param name="measure"></param>
        /// <param name="dateMeasure"></param>
        /// <param name="isAverage"></param>
        /// <returns></returns>
        public string GetMDXQuery(IEnumerable<TypedMdxElement> columns, MdxRangeElement dateRange,
            string measure, string dateMeasure,
            bool isAverage = false)
        {
            var builder = getBuilder();

            IMdxElement measureMember = GetAvgOrSumMeasure(dateRange, isAverage);
            // Columns are the all-dates total followed by the values for each date in the range;
            // rows are the given dimensions.
            builder.Cube("Dashboard")
                .With(new MdxMember(fieldMember, new MdxMeasureElement(measure)), measureMember)
                .Columns(new TypedMdxElement(new UnionMdxElement(new MdxHierarchy(dateMeasure),
                    new MdxMeasureElement(fieldAllMember)),
                    new UnionMdxElement(dateRange, new MdxMeasureElement(fieldMember))))
                .Rows(new TypedMdxElement(columns));
            return builder.Build();
        }

        private static IMdxElement GetAvgOrSumMeasure(MdxRangeElement dateRange, bool isAverage)
        {
            // fieldAll totals or averages the selected measure across the date range, and becomes
            // the extra first column beside the per-date values.
            return isAverage ? new MdxMember(fieldAllMember, new MdxAvg(dateRange, fieldMember))
                : new MdxMember(fieldAllMember, new MdxSum(dateRange, fieldMember));
        }

        /// <summary>
        /// Выполнить MDX запрос
        /// </summary>
        /// <param name="mdxQuery"></param>
        /// <returns></returns>
        private static CellSet MdxExecute(string mdxQuery)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["olap"].ConnectionString;
            return MdxExecutor.RunMdx(mdxQuery, connectionString);
        }
    }
}
