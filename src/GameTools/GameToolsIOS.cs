using UnityEngine;
using GooglePlayGames;

namespace GameTools
{
    public delegate void    InitEndAction( bool success );
    
    /// <summary>
    /// Uninitialized is 0, the default. Failed sorts after Complete, so ordered comparisons against
    /// Complete also match Failed.
    /// </summary>
    public enum InitState
    {
        Uninitialized,      // Not initialized
        Initializing,       // Begun initializing all GameManagers (all OnInit functions run)
        Initialized,        // OnInit for all managers complete
        SettingUp,          // Begun running the OnSetup coroutines
        Complete,           // Final state is complete
        Failed,             // Init failed
    }
}
