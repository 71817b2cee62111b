/*
 * Scan steps for level 1 exit, level 2 entry and level 2 exit, numbered implicitly 0 to 2.
 */
namespace EvmeZa.Pages
{
    public enum ScanActionType
    {
        ExitLevel1,
        EntryLevel2,
        ExitLevel2
    }
}
