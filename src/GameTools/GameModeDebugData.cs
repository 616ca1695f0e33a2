/*
 * Holds a game mode resource path in a scene; GameModeManager switches to it on full
 * initialization when it is not empty.
 */
using UnityEngine;

namespace GameTools
{
    public class GameModeDebugData : MonoBehaviour
    {
        #region VARIABLES

        [SerializeField]
        private string m_gameModeOverride;

        #endregion
        #region PROPERTIES

        public string GameModeOverride
        {
            get { return m_gameModeOverride; }
            set { m_gameModeOverride = value; }
        }
        #endregion
    }
}
