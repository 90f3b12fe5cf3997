namespace DranoVel.Web.Common.Query.Descriptor
{
    /// <summary>
    /// Lets a caller run a descriptor query its own way and replace the SQL for individual filter
    /// members.
    /// </summary>
    public interface IQueryDescriptorDetailResultProvider<T> where T : class, new()
    {
        /// <summary>
        /// The execute query using q d d.
        /// </summary>
        /// <param name="queryDetailDescriptor">
        /// The query detail descriptor.
        /// </param>
        /// <returns>
        /// The query detail descriptor result.
        /// </returns>
        QueryDetailDescriptorResult ExecuteQueryUsingQDD(QueryDetailDescriptor<T> queryDetailDescriptor);

        /// <summary>
        /// The handle custom query parsing.
        /// </summary>
        /// <param name="memberName">
        /// The member name.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="framedQueryResult">
        /// The framed query.
        /// </param>
        /// <returns>
        /// True when a custom query was framed for the member.
        /// </returns>
        bool HandleCustomQueryParsing(string memberName, string parameter, out string framedQueryResult);
    }
}
