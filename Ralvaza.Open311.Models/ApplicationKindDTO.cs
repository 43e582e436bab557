/*
 * Names two application kinds; Development is 0, the default of an unset value.
 */
namespace Ralvaza.Open311.Models
{
    public enum ApplicationKindDTO
    {
        Development,
        Production
    }
}
