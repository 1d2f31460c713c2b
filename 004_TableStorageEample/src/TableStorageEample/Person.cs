/*
 * Table storage entity holding one person's names, contact, card and national ID details. Every
 * new instance gets a fresh GUID as RowKey, and PartitionKey is left for the caller to set.
 */
using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace TableStorageExample
{
    class Person : TableEntity
    {
        public Person()
        {
            RowKey = Guid.NewGuid().ToString();
        }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string ZipCode { get; set; }
        public string Telephone { get; set; }
        public string CredidCard { get; set; }
        public string NationalId { get; set; }
    }
}
