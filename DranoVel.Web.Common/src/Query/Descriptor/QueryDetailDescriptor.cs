/*
 * Turns a Kendo grid DataSourceRequest into a paged SQL Server query. Sorts, page and filters are
 * copied from the request. Grid filters become parameterized predicates and custom descriptors
 * become inlined IN/NOT IN lists, and both are joined into one WHERE clause shared by a page query
 * and a count query. ExecuteQueryOverSQLUsingQDD runs both queries on one SqlCommand, maps the
 * page rows to T with ModelMapper and returns them as JSON with the page and total. The builders
 * read the descriptor's own lists rather than the request, so PopulateQueryDescriptorTables, or
 * direct assignment of the lists, must come first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using DranoVel.Web.Common;
using Kendo.Mvc.UI.Fluent;

namespace DranoVel.Web.Common.Query.Descriptor
{
    /// <summary>
    /// T is the row model that ModelMapper fills; whether T has a UserId property also decides the
    /// default ORDER BY.
    /// </summary>
    [Serializable]
    public class QueryDetailDescriptor<T> where T : class, new()
    {
        /// <summary>
        /// Optional hook: when it is set and claims a member, DescriptorToSqlServerQuery uses its
        /// SQL text instead of the built-in operator translation; when it is null, only the
        /// built-in switch applies.
        /// </summary>
        private IQueryDescriptorDetailResultProvider<T> resultProviderHandle;

        public List<SortingDescriptor> SortingDescriptors { get; set; }

        public List<Kendo.Mvc.FilterDescriptor> FilterDescriptors { get; set; }

        /// <summary>
        /// The constructor does not create this list; null means no custom filters, and
        /// CustomFiltersToInlinedQuery then returns an empty string.
        /// </summary>
        public List<CustomFilterDescriptor> CustomFilterDescriptors { get; set; }

        /// <summary>
        /// One-based page number; together with PageSize it gives OFFSET (Page - 1) * PageSize.
        /// </summary>
        public int Page { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// The filters of each OR composite; FiltersToParameterizedQuery joins a group with or.
        /// </summary>
        private readonly List<List<FilterDescriptor>> orFilterGroups = new List<List<FilterDescriptor>>();

        public QueryDetailDescriptor()
        {
            // Both lists start empty so that PopulateQueryDescriptorTables can append to them
            // without null checks.
            this.SortingDescriptors = new List<SortingDescriptor>();
            this.FilterDescriptors = new List<Kendo.Mvc.FilterDescriptor>();
        }

        #region Public Method

        /// <summary>
        /// Copies the request into this descriptor. The lists are appended to and never cleared, so
        /// a second call adds the same sorts and filters again, while Page and PageSize are
        /// overwritten.
        /// </summary>
        public void PopulateQueryDescriptorTables(DataSourceRequest request)
        {
            this.QueryDetailDescriptorFromGridCommand(request);
        }

        private FilterDescriptor GetFilterDescriptor(IFilterDescriptor filter)
        {
            // The hard cast throws InvalidCastException when given a CompositeFilterDescriptor, so
            // only simple filters may reach this method.
            var descriptor = (FilterDescriptor)filter;
            // Builds a detached copy for SQL building. The value becomes lower-case text, so 'ABC'
            // gives 'abc' and 42 gives '42', and null stays null. Each ] in the member is doubled
            // so it fits inside [ ] brackets, e.g. a]b later appears as [a]]b].
            return new FilterDescriptor()
            {
                Operator = descriptor.Operator,
                // Lower the search token for string
                Value = descriptor.Value?.ToString().ToLower(),
                Member = descriptor.Member?.Replace("]", "]]")
            };
        }

        /// <summary>
        /// Nested composites are flattened into one list; the filters of an OR composite are also
        /// kept as a group so they are joined with or. A composite within a composite fails the
        /// cast in GetFilterDescriptor, and that error is passed on.
        /// </summary>
        private void QueryDetailDescriptorFromGridCommand(DataSourceRequest request)
        {
            try
            {
                // A null request leaves the descriptor as it was.
                if (request != null)
                {
                    // Sorting descriptors
                    foreach (var sortingDescriptor in request.Sorts.Select(sortDescriptor => new SortingDescriptor
                     {
                         SortMember = sortDescriptor.Member,
                         SortDirection = sortDescriptor.SortDirection
                     }))
                    {
                        // Sorts keep the request's order; BuildQueryOverSQL later drops repeated
                        // members and keeps the first direction given.
                        this.SortingDescriptors.Add(sortingDescriptor);
                    }

            
                    // Page is one-based, matching the OFFSET calculation in
                    // BuildQueryOverSQL.
                    this.Page = request.Page;
                    this.PageSize = request.PageSize;

                    // Top-level filters are all joined with and later; only the children of an OR
                    // composite are grouped.
                    foreach (var innerFilter in request.Filters)
                    {
                        if (innerFilter is CompositeFilterDescriptor)
                        {
                            var descriptor = (CompositeFilterDescriptor)innerFilter;
                            // The group holds the very same objects that are added to
                            // FilterDescriptors, so FiltersToParameterizedQuery can find them by
                            // reference.
                            var group = new List<FilterDescriptor>();
                            foreach (
                                var filterCopy in
                                descriptor.FilterDescriptors.Select(filterInner => this.GetFilterDescriptor(filterInner)))
                            {
                                this.FilterDescriptors.Add(filterCopy);
                                group.Add(filterCopy);
                            }
                            // An AND composite keeps no group; its children stay in the flat list
                            // and are ANDed like top-level filters, which gives the same logic.
                            if (descriptor.LogicalOperator == FilterCompositionLogicalOperator.Or) this.orFilterGroups.Add(group);
                        }
                        else
                        {
                            this.FilterDescriptors.Add(GetFilterDescriptor(innerFilter));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so a bad request, such as a nested composite,
                // still reaches the caller after tracing.
                Trace.TraceError("Error in Controller, InnerException {0} Message: {1}  stack Trace {2}", ex.InnerException, ex.Message, ex.StackTrace);
                throw;
            }
        }

        private string DescriptorToSqlServerQuery(Kendo.Mvc.FilterDescriptor fd, SqlCommand command)
        {
            try
            {
                // The name is derived from the current count, so it stays distinct as long as each
                // predicate adds exactly one parameter. Every path below that returns does so; the
                // default case throws before adding anything.
                var placeholderName = "@PARAMETER" + command.Parameters.Count.ToString();
                string customQuery;
                var value = fd.Value;

                string parsedQuery = string.Empty;

                // Scenario when the user has a custom Query for search property
                if (this.resultProviderHandle != null && this.resultProviderHandle.HandleCustomQueryParsing(fd.Member, placeholderName, out parsedQuery))
                {
                    // The provider frames its SQL around placeholderName. The raw value is bound
                    // as it is, without the LIKE escaping or the DBNull substitution done below.
                    command.Parameters.Add(new SqlParameter(placeholderName, value));
                    return parsedQuery;
                }

                // For filters copied by GetFilterDescriptor the member is already ]-doubled, so
                // wrapping it in [ ] keeps it a single identifier.
                switch (fd.Operator)
                {
                    case FilterOperator.IsLessThan:
                        customQuery = "[" + fd.Member + "] < " + placeholderName;
                        break;
                    case FilterOperator.IsLessThanOrEqualTo:
                        customQuery = "[" + fd.Member + "] <= " + placeholderName;
                        break;
                    case FilterOperator.IsEqualTo:
                        customQuery = "[" + fd.Member + "] = " + placeholderName;
                        break;
                    case FilterOperator.IsNotEqualTo:
                        customQuery = "[" + fd.Member + "] <> " + placeholderName;
                        break;
                    case FilterOperator.IsGreaterThanOrEqualTo:
                        customQuery = "[" + fd.Member + "] >= " + placeholderName;
                        break;
                    case FilterOperator.IsGreaterThan:
                        customQuery = "[" + fd.Member + "] > " + placeholderName;
                        break;
                    case FilterOperator.StartsWith:
                        // The four LIKE operators escape %, _ and [ in the text and then add their
                        // own % wildcards. A null Value throws at ToString, and the catch below
                        // logs and rethrows it.
                        value = fd.Value.ToString().ToSqlSafeLikeData() + "%";
                        customQuery = "[" + fd.Member + "] LIKE " + placeholderName;
                        break;
                    case FilterOperator.EndsWith:
                        value = "%" + fd.Value.ToString().ToSqlSafeLikeData();
                        customQuery = "[" + fd.Member + "] LIKE " + placeholderName;
                        break;
                    case FilterOperator.Contains:
                        value = "%" + fd.Value.ToString().ToSqlSafeLikeData() + "%";
                        customQuery = "[" + fd.Member + "] LIKE " + placeholderName;
                        break;
                    case FilterOperator.DoesNotContain:
                        value = "%" + fd.Value.ToString().ToSqlSafeLikeData() + "%";
                        customQuery = "[" + fd.Member + "] NOT LIKE " + placeholderName;
                        break;
                    // IsNull, IsNotNull, IsEmpty, IsNotEmpty and the two null-or-empty cases
                    // ignore the value. A parameter is still added below, which keeps the
                    // numbering at one per predicate.
                    case FilterOperator.IsNull:
                        customQuery = "[" + fd.Member + "] IS NULL";
                        break;
                    case FilterOperator.IsNotNull:
                        customQuery = "[" + fd.Member + "] IS NOT NULL";
                        break;
                    case FilterOperator.IsEmpty:
                        customQuery = "[" + fd.Member + "] = ''";
                        break;
                    case FilterOperator.IsNotEmpty:
                        customQuery = "[" + fd.Member + "] <> ''";
                        break;
                    // True when the column's text occurs inside the parameter value; e.g. a column
                    // holding 'ab' matches the value 'xaby'.
                    case FilterOperator.IsContainedIn:
                        // Should only be used with string-columns
                        customQuery = "CHARINDEX([" + fd.Member + "]," + placeholderName + ") > 0";
                        break;
                    case FilterOperator.IsNullOrEmpty:
                        customQuery = "([" + fd.Member + "] IS NULL OR [" + fd.Member +  "] = '')";
                        break;
                    case FilterOperator.IsNotNullOrEmpty:
                        // COALESCE turns NULL into '', so null and empty both fail the test.
                        customQuery = "(COALESCE([" + fd.Member + "], '') <> '')";
                        break;


                    // Operators with no translation throw; the message names the member, operator
                    // and value, and the catch below traces it as well.
                    default:
                        throw new Exception(
                            string.Format("There is no translator for [{0}] {1} {2}", fd.Member, fd.Operator,
                                fd.Value));
                }

                // A null value is bound as DBNull.Value so that SQL Server receives NULL.
                command.Parameters.Add(new SqlParameter(placeholderName, value ?? DBNull.Value));
                return customQuery;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format(
                    "Error in DescriptorToSqlServerQuery, FilterDescriptor: {0}, Operator: {1}, Value: {2}. Exception: {3}",
                    fd.Member, fd.Operator, fd.Value, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Joins all flattened filters with one operator, wrapping each predicate in parentheses;
        /// the filters of an OR composite form one predicate, e.g. ((a) and ((b) or (c))).
        /// </summary>
        private string FiltersToParameterizedQuery(FilterCompositionLogicalOperator compositionOperator = FilterCompositionLogicalOperator.And, SqlCommand command = null)
        {
            try
            {
                // With no filters the result is an empty string, which BuildQueryOverSQL drops
                // from the WHERE join.
                if (!this.FilterDescriptors.Any()) return "";
                var customFilteredQuery = "(";
                var conditionOperator = "";
                foreach (var fd in this.FilterDescriptors)
                {
                    // Looks up the OR group, if any, that holds this exact filter object.
                    // ReferenceEquals keeps two equal-looking filters from different composites
                    // apart. Each lookup scans every group.
                    var group = this.orFilterGroups.FirstOrDefault(g => g.Any(x => ReferenceEquals(x, fd)));
                    // Later members of a group are skipped because the group's first member has
                    // already emitted the whole group.
                    if (group != null && !ReferenceEquals(group[0], fd)) continue;
                    // Parameters are numbered in emission order; on an empty command, a plain
                    // filter followed by an OR pair uses @PARAMETER0, @PARAMETER1 and @PARAMETER2.
                    var predicate = group == null ? this.DescriptorToSqlServerQuery(fd, command) : string.Join(" or ", group.Select(g => "(" + this.DescriptorToSqlServerQuery(g, command) + ")"));
                    customFilteredQuery = customFilteredQuery + conditionOperator + "(" + predicate + ")";
                    // The joiner is set only after the first predicate, so no operator leads the
                    // list.
                    conditionOperator = compositionOperator == FilterCompositionLogicalOperator.And ? " and " : " or ";
                }

                customFilteredQuery += ")";
                return customFilteredQuery;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error in FiltersToParameterizedQuery, Exception: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds the page query and the count query from this descriptor; the filter values are
        /// added to sqlCommand as parameters.
        /// </summary>
        internal string BuildQueryOverSQL(string tableName, string spQuery, SqlCommand sqlCommand, out string finalCountQuery)
        {
            // Custom filters are inlined and add no parameters, so grid filter parameters are
            // numbered from the command's existing count.
            try
            {
                // Custom filters and grid filters are joined with AND; either part may be empty.
                var sqlQueryWhereCondition = string.Join(" AND ", new[] { this.CustomFiltersToInlinedQuery(), this.FiltersToParameterizedQuery(command: sqlCommand) }.Where(part => part.Length > 0));
                var sqlQuerySortCondition = "";
                // Example: Page 3 with PageSize 20 gives OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY;
                // Page 0 would give a negative offset.
                var sqlQueryOffsetAndFetchCondition = " OFFSET " + ((this.Page - 1) * this.PageSize).ToString() + " ROWS FETCH NEXT " + this.PageSize.ToString() + " ROWS ONLY";
                var sortColumnList = new List<string>();
                var separator = "";

                if (this.SortingDescriptors != null)
                {
                    foreach (var sd in this.SortingDescriptors)
                    {
                        // Avoid similar sorted attributes
                        if (sortColumnList.Contains(sd.SortMember))
                        {
                        }
                        else
                        {
                            // Example: sorts Name asc, Date desc, Name desc give [Name] ASC,[Date]
                            // DESC. Any direction other than Ascending becomes DESC, and a null
                            // member becomes [].
                            sqlQuerySortCondition = sqlQuerySortCondition + separator + "[" + (sd.SortMember ?? string.Empty).Replace("]", "]]") + "]" + (sd.SortDirection == System.ComponentModel.ListSortDirection.Ascending ? " ASC" : " DESC");

                            separator = ",";
                            sortColumnList.Add(sd.SortMember);
                        }
                    }
                }

                var finalSqlQuery = string.Empty;

                // Adding where clause
                    if (sqlQueryWhereCondition.Length > 0) sqlQueryWhereCondition = " WHERE " + sqlQueryWhereCondition;
                    // WHERE, ORDER BY and paging are appended directly after spQuery, so spQuery
                    // must end where a WHERE clause may follow.
                    if (sqlQuerySortCondition.Length > 0)
                    {
                        finalSqlQuery = spQuery + " " + sqlQueryWhereCondition + " ORDER BY " + sqlQuerySortCondition +
                                        " " + sqlQueryOffsetAndFetchCondition;
                    }
                    else
                    {
                        // OFFSET/FETCH needs an ORDER BY, so without sorts the results default to
                        // ordering by [UserId] when T has it, else to no set order.
                        sqlQuerySortCondition = " ORDER BY " + (typeof(T).GetProperty("UserId") != null ? "[UserId]" : "(SELECT NULL)");
                        // Example: with no filters or sorts, page 1, and a T that has UserId, the
                        // result is spQuery followed by ORDER BY [UserId] OFFSET 0 ROWS FETCH NEXT
                        // PageSize ROWS ONLY.
                        finalSqlQuery = spQuery + " " + sqlQueryWhereCondition + sqlQuerySortCondition +
                                          sqlQueryOffsetAndFetchCondition;
                    }

                // The total counts the rows of tableName that pass the same WHERE filters.
                finalCountQuery = "select count(1) from " + tableName + sqlQueryWhereCondition;
                // The count query has no ORDER BY or paging. It reads tableName while the page
                // query reads spQuery, so both sources must expose the filtered columns.
                return finalSqlQuery;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error in BuildQueryOverSQL, Exception: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs the page query and the count query on one SqlCommand so that both see the same
        /// filter parameters, then maps the page rows to T. Returns them as JSON together with Page
        /// and the filtered total.
        /// </summary>
        public QueryDetailDescriptorResult ExecuteQueryOverSQLUsingQDD(string sqlConnectionString, string tableName, string spQuery)
        {
                // The command collects the filter parameters while the queries are built and is
                // then reused for both executions.
                var sqlCommand = new SqlCommand();
            try
            {
                var finalSqlQuery = this.BuildQueryOverSQL(tableName, spQuery, sqlCommand, out var finalCountQuery);

                var dataTable = new System.Data.DataTable();
                int totalCount = 0;
                using (var sqlConnection = new SqlConnection(sqlConnectionString))
                {
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.CommandText = finalSqlQuery;
                    using (var adapter = new System.Data.SqlClient.SqlDataAdapter(sqlCommand))
                    {
                        // FillSchema sets up the columns with their database types before any rows
                        // arrive; the adapter opens and closes the closed connection itself.
                        adapter.FillSchema(dataTable, System.Data.SchemaType.Mapped);
                        // Clearing constraints lets Fill load rows that would break keys the
                        // schema implies, such as repeated key values.
                        dataTable.Constraints.Clear();
                        adapter.Fill(dataTable);
                    }
                    // Open is needed here only for ExecuteScalar, since the adapter left the
                    // connection closed after Fill.
                    sqlConnection.Open();

                    sqlCommand.CommandText = finalCountQuery;
                    // The command still holds the filter parameters, which the count query's WHERE
                    // uses; a count beyond int range would fail this cast.
                    totalCount = (int)sqlCommand.ExecuteScalar();
                }

                var mapper = new ModelMapper();
                // Only properties of the types ModelMapper handles are filled from the columns;
                // the others keep their defaults.
                var models = mapper.Map<T>(dataTable);

                // Page echoes the requested page; Total is the count of filtered rows, not the
                // size of this page.
                return new QueryDetailDescriptorResult
                {
                    Page = this.Page,
                    Total = totalCount,
                    SerializedData = JsonConvert.SerializeObject(models)
                };
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error in ExecuteQueryOverSQLUsingQDD, Exception: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds the custom-filter part, writing the values into the SQL as quoted literals rather
        /// than parameters and joining descriptors with AND. Example: Status In ['a', "b'c"] gives
        /// [Status] IN ('a','b''c').
        /// </summary>
        private string CustomFiltersToInlinedQuery()
        {
            string customFilteredQuery = string.Empty;
            try
            {
                // A null list gives an empty string, which BuildQueryOverSQL leaves out.
                if(this.CustomFilterDescriptors != null)
                {
                    int index = 1;
                    foreach (var fd in this.CustomFilterDescriptors)
                    {
                        switch (fd.PredicateCategoryType)
                        {
                            case CustomFilterDescriptorPredicate.PredicateType_GreaterThan:
                                // GreaterThan and LesserThan have no translation, so either one
                                // fails the whole query build.
                                throw new NotSupportedException();

                            case CustomFilterDescriptorPredicate.PredicateType_In:
                                // A null In or NotIn list throws ArgumentNullException from
                                // Select; it is traced and rethrown. Null items become ''.
                                customFilteredQuery = customFilteredQuery + "[" + (fd.PredicatePropertyName ?? string.Empty).Replace("]", "]]") + "]" + " IN (" + string.Join(",", fd.PredicatePropertyCompareIn.Select(i => (i ?? string.Empty).ToSqlSafeString())) + ")";
                                break;

                            case CustomFilterDescriptorPredicate.PredicateType_LesserThan:
                                throw new NotSupportedException();

                            case CustomFilterDescriptorPredicate.PredicateType_NotIn:
                                customFilteredQuery = customFilteredQuery + "[" + (fd.PredicatePropertyName ?? string.Empty).Replace("]", "]]") + "]" + " NOT IN (" + string.Join(",", fd.PredicatePropertyCompareNotIn.Select(i => (i ?? string.Empty).ToSqlSafeString())) + ")";
                                break;
                        }
                        // AND goes between descriptors and not after the last one, using the
                        // one-based index compared to Count.
                        if(index < this.CustomFilterDescriptors.Count)
                        {
                            customFilteredQuery += " AND ";
                        }
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error in CustomFiltersToInlinedQuery, Exception: " + ex.Message);
                throw;
            }

            return customFilteredQuery;            
        }
        #endregion Public Method
    }
}
