/*
 * The kind of an entrance/exit point (EntranceExitObj.type): 0 both ways, 1 entrance, 2 exit.
 */
namespace EvmeZa.Object
{
    public enum GateType
    {
        entranceExit = 0,
        entrance = 1,
        exit = 2
    }
}
