/*
 * Plain asset record: an integer index, with value and cost kept as strings.
 */
namespace App.Net
{
    public class Asset
    {
        public int idx;
        public string value;
        public string cost;
    }
}
