/*
 * Asc and Desc are aliases that share 0 and 1 with the long names.
 */
namespace Ralvaza.Open311.Models
{
    public enum SortOrder
    {
        Ascending = 0, Asc = 0, Descending = 1, Desc = 1
    }
}
