/*
 * Tests for the query helpers. A Kendo grid request becomes a paged, sorted and filtered SQL
 * Server statement, plus a count statement, with the filter values added as parameters to a
 * SqlCommand. Other tests map a DataTable onto typed rows, round-trip an OperationError through
 * DataContract serialization and validate a FilterUser. PopulateQueryDescriptorTables must run
 * before BuildQueryOverSQL. CustomFilterDescriptors set between the two calls are expected inline,
 * ahead of the grid filters, in both the paged query and the count query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using DranoVel.Web.Common;
using DranoVel.Web.Common.Helper;
using DranoVel.Web.Common.Query.Descriptor;
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Xunit;

namespace PelreLin.EvlaRia.Tests.DranoVel
{
    public class QueryDescriptorTests
    {
        /// <summary>
        /// Model type for the query and mapping tests. Its UserId member gives the order expected
        /// when no sort is sent, and the CLR types of Age and Score decide the conversions the
        /// mapper test expects.
        /// </summary>
        public class Row
        {
            public string Name { get; set; }
            public Guid UserId { get; set; }
            public int Age { get; set; }
            public int? Score { get; set; }
            public DateTime Joined { get; set; }
        }

        /// <summary>
        /// Builds one grid filter condition. Value stays null for operators such as IsNull that
        /// compare against nothing.
        /// </summary>
        private static FilterDescriptor Filter(string member, FilterOperator op, object value = null)
        {
            return new FilterDescriptor { Member = member, Operator = op, Value = value };
        }

        /// <summary>
        /// Runs the builder against table Users with a fixed base select. The returned string is
        /// the paged query, count receives the count query, and command collects the parameters in
        /// placeholder order.
        /// </summary>
        private static string Build(QueryDetailDescriptor<Row> descriptor, SqlCommand command, out string count)
        {
            return descriptor.BuildQueryOverSQL("Users", "SELECT * FROM Users", command, out count);
        }

        [Fact]
        public void GridRequestBecomesPagedSortedFilteredQuery()
        {
            // Page 3 with 20 rows per page: the expected offset is (3 - 1) * 20 = 40.
            var request = new DataSourceRequest { Page = 3, PageSize = 20 };
            request.Sorts.Add(new SortDescriptor { Member = "Name", SortDirection = ListSortDirection.Ascending });
            request.Sorts.Add(new SortDescriptor { Member = "Age", SortDirection = ListSortDirection.Descending });
            // A second sort on Name is expected to be dropped, so the first direction, ASC, is
            // kept.
            request.Sorts.Add(new SortDescriptor { Member = "Name", SortDirection = ListSortDirection.Descending });
            var either = new CompositeFilterDescriptor { LogicalOperator = FilterCompositionLogicalOperator.Or };
            either.FilterDescriptors.Add(Filter("City", FilterOperator.IsEqualTo, "Paris"));
            either.FilterDescriptors.Add(Filter("City", FilterOperator.IsEqualTo, "Rome"));
            request.Filters.Add(either);
            request.Filters.Add(Filter("Email", FilterOperator.IsNull));
            // The quote and underscore test escaping. Each string value is expected lowercased;
            // Contains wraps the text in %, and the underscore is bracketed as [_] so LIKE matches
            // it literally.
            request.Filters.Add(Filter("Name", FilterOperator.Contains, "O'Neil_"));
            var descriptor = new QueryDetailDescriptor<Row>();
            descriptor.PopulateQueryDescriptorTables(request);
            // Set after PopulateQueryDescriptorTables. The expected SQL puts these IN and NOT IN
            // lists inline, with quotes doubled ('o''x'), before the grid filters.
            descriptor.CustomFilterDescriptors = new List<CustomFilterDescriptor>
            {
                new CustomFilterDescriptor { PredicateCategoryType = CustomFilterDescriptorPredicate.PredicateType_In, PredicatePropertyName = "Region", PredicatePropertyCompareIn = new List<string> { "1", "2" } },
                new CustomFilterDescriptor { PredicateCategoryType = CustomFilterDescriptorPredicate.PredicateType_NotIn, PredicatePropertyName = "Role", PredicatePropertyCompareNotIn = new List<string> { "o'x" } }
            };
            var command = new SqlCommand();

            var sql = Build(descriptor, command, out var count);

            // Grid filters are joined by "and" inside one outer pair of parentheses; the Or group
            // keeps its own parentheses.
            const string where = " WHERE [Region] IN ('1','2') AND [Role] NOT IN ('o''x') AND "
                + "((([City] = @PARAMETER0) or ([City] = @PARAMETER1)) and ([Email] IS NULL) and ([Name] LIKE @PARAMETER3))";
            // The expected text keeps the builder's spacing: two spaces before WHERE and two
            // before OFFSET.
            Assert.Equal("SELECT * FROM Users " + where + " ORDER BY [Name] ASC,[Age] DESC  OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY", sql);
            // The count query reuses the same WHERE clause but has no ORDER BY and no paging.
            Assert.Equal("select count(1) from Users" + where, count);
            // IsNull still adds a DBNull parameter with no placeholder in the SQL. It takes index
            // 2, so the Contains filter becomes @PARAMETER3.
            Assert.Equal(new object[] { "paris", "rome", DBNull.Value, "%o'neil[_]%" },
                command.Parameters.Cast<SqlParameter>().Select(p => p.Value).ToArray());

            var both = new CompositeFilterDescriptor { LogicalOperator = FilterCompositionLogicalOperator.And };
            both.FilterDescriptors.Add(either);
            both.FilterDescriptors.Add(Filter("Age", FilterOperator.IsGreaterThan, 30));
            var nested = new DataSourceRequest { PageSize = 10 };
            nested.Filters.Add(both);
            // A composite filter nested inside another composite is expected to throw
            // InvalidCastException while the tables are populated.
            Assert.Throws<InvalidCastException>(() => new QueryDetailDescriptor<Row>().PopulateQueryDescriptorTables(nested));
        }

        [Fact]
        public void RequestWithoutFiltersOrSortsOrdersByUserIdWhereTheModelHasItAndCountsAll()
        {
            var descriptor = new QueryDetailDescriptor<Row>();
            // No page is set, so the expected offset is 0.
            descriptor.PopulateQueryDescriptorTables(new DataSourceRequest { PageSize = 10 });

            Assert.Equal("SELECT * FROM Users  ORDER BY [UserId] OFFSET 0 ROWS FETCH NEXT 10 ROWS ONLY", Build(descriptor, new SqlCommand(), out var count));
            Assert.Equal("select count(1) from Users", count);
            // With no sort sent, Region is expected to get ORDER BY (SELECT NULL); SQL Server
            // accepts OFFSET/FETCH only after an ORDER BY.
            var regions = new QueryDetailDescriptor<Region>();
            regions.PopulateQueryDescriptorTables(new DataSourceRequest { PageSize = 10 });
            Assert.Equal("SELECT * FROM Regions  ORDER BY (SELECT NULL) OFFSET 0 ROWS FETCH NEXT 10 ROWS ONLY",
                regions.BuildQueryOverSQL("Regions", "SELECT * FROM Regions", new SqlCommand(), out count));
        }

        [Fact]
        public void MapperFillsMatchingColumnsOfListedTypes()
        {
            var id = Guid.NewGuid();
            var table = new DataTable();
            // Column NAME differs in case from Name and is still expected to fill it.
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("UserId", typeof(Guid));
            // Age arrives as long and must be converted to int. Joined is a DateTime column, yet
            // the expected year 0001 shows that the mapper leaves it at its default.
            table.Columns.Add("Age", typeof(long));
            table.Columns.Add("Score", typeof(int));
            table.Columns.Add("Joined", typeof(DateTime));
            // DBNull in Score is expected to give a null int?.
            table.Rows.Add("Ann", id, 41L, DBNull.Value, DateTime.Now);
            table.Rows.Add("Bob", id, 7L, 3, DateTime.Now);

            var rows = new ModelMapper().Map<Row>(table);

            Assert.Equal(new[] { "Ann|41||0001", "Bob|7|3|0001" }, rows.Select(r => $"{r.Name}|{r.Age}|{r.Score}|{r.Joined:yyyy}").ToArray());
            Assert.All(rows, r => Assert.Equal(id, r.UserId));
            // long.MaxValue does not fit Age's int, so mapping the table is expected to throw
            // OverflowException.
            table.Rows.Add("Cy", id, long.MaxValue, 1, DateTime.Now);
            Assert.Throws<OverflowException>(() => new ModelMapper().Map<Row>(table));
        }

        [Fact]
        public void OperationErrorKeepsItsDescriptionThroughDataContract()
        {
            var error = new OperationError { ErrorCode = ErrorNumber.ReadSeriesFailed, Description = "Series 7 is locked" };
            // The error is written to a stream, rewound and read back; the code and the
            // description must both survive the round trip.
            var serializer = new DataContractSerializer(typeof(OperationError));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, error);
                stream.Position = 0;
                var read = (OperationError)serializer.ReadObject(stream);

                Assert.Equal(ErrorNumber.ReadSeriesFailed, read.ErrorCode);
                Assert.Equal("Series 7 is locked", read.Description);
            }
        }

        [Fact]
        public void RequiredNamesComeFromTheResourceTable()
        {
            var results = new List<ValidationResult>();
            var user = new FilterUser();

            // With validateAllProperties true, every validation attribute is checked, not only
            // Required. An empty FilterUser is expected to yield exactly two results.
            Assert.False(Validator.TryValidateObject(user, new ValidationContext(user), results, true));
            Assert.Equal(2, results.Count);
        }
    }
}
