/*
 * Plain pair of Key and Value strings with no behavior.
 */
namespace SharedStorage
{
    public class PersonRedis
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
