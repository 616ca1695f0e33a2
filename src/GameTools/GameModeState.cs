/*
 * Game mode lifecycle states: not active, preparing, active and unloading.
 */
namespace GameTools
{
    public enum GameModeState
    {
        eNotActive,
        ePreparing,
        eActive,
        eUnloading,
    }
}
