/*
 * Production is 0 here, so an unset value reads as Production.
 */
namespace Ralvaza.Open311.Models
{
    public enum TenantKindDTO
    {
        Production,
        Development
    }
}
