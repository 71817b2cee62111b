/*
 * How a season pass is held (SeasonPassObj.approvalType): shared within a company group, or bought
 * by one person.
 */
namespace EvmeZa.Object.SeasonPass
{
    public enum SPIndividual
    {
        SHARED = 1,
        INDIVIDUAL = 2
    }
}
