/*
 * Maps a property to a query column and a comparison operator. The operator-only constructor
 * leaves QueryColumn null, and the column constructor defaults to QueryOperator.Default.
 */
using System;

namespace SCADA.CommonLib
{
    public class QueryAttribute : Attribute
    {

        public string QueryColumn { get; private set; }
        public QueryOperator QueryOperator { get; private set; }

        public QueryAttribute(string queryColumn, QueryOperator queryOperator = QueryOperator.Default)
        {
            QueryColumn = queryColumn;
            QueryOperator = queryOperator;
        }

        public QueryAttribute(QueryOperator queryOperator) 
        {
            QueryOperator = queryOperator;
        }
    }
}
