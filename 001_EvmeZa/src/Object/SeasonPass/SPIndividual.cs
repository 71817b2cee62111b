/*
 * How a season pass is held (SeasonPassObj.approvalType, as PassApprovalType numbers it): bought for
 * a company group to share (or a public pass), or an individual company pass for one person.
 */
namespace EvmeZa.Object.SeasonPass
{
    public enum SPIndividual
    {
        SHARED = 2,
        INDIVIDUAL = 3
    }
}
