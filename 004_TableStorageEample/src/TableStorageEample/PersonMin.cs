/*
 * Plain class with a person's city and names, not a table entity.
 */
namespace TableStorageExample
{
    class PersonMin
    {
        public string City { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
