/*
 * Pairs a column name with a sort direction as an immutable value; the constructor rejects a null
 * name, though default(OrderByClause) still has a null ColumnName.
 */
using System;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    public struct OrderByClause
    {
        public OrderByClause(string columName, Order order)
        {
            if(columName == null)
            {
                throw new ArgumentNullException(nameof(columName));
            }

            this.ColumnName = columName;
            this.Order = order;
        }

        public string ColumnName { get; }
        public Order Order { get; }
    }
}
