/*
 * Table storage entity for one sale and its customer. The constructor gives every instance a new
 * GUID RowKey, leaving PartitionKey to the caller.
 */
using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace TableExample
{
    class Model : TableEntity
    {
        public Model()
        {
            RowKey = Guid.NewGuid().ToString();
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BirthDate { get; set; }
        public int OrderQuantity { get; set; }
        public double UnitPrice { get; set; }
        public double SalesAmmount { get; set; }
    }
}
