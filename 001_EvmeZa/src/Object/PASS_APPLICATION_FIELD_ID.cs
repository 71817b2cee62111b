/*
 * Ids of the fixed fields of a pass application form (PassApplicationFormObj.DataField.id).
 */
namespace EvmeZa.Object
{
    public enum PASS_APPLICATION_FIELD_ID
    {
        PHONE = 1,
        ICNO = 2,
        PARKING_BAY_ID = 3
    }
}
