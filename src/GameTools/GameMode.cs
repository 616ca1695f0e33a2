/*
 * Holds a game mode's code name, display name and scene manifest, plus its current lifecycle
 * state; subclasses override the four empty hooks, which GameModeManager calls right after setting
 * the matching state during a switch.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameTools
{
    public class GameMode : MonoBehaviour
    {
        #region VARIABLES

        [SerializeField]
        private string m_codeName;
        [SerializeField]
        private string m_displayName;
        [SerializeField]
        private SceneManifest m_scenes;

        #endregion
        #region PROPERTIES

        public string CodeName
        {
            get { return m_codeName; }
            protected set { m_codeName = value; }
        }
        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }
        public SceneManifest Scenes
        {
            get { return m_scenes; }
            protected set { m_scenes = value; }
        }
        public GameModeState GameModeState { get; set; }

        #endregion

        /// <summary>
        /// Every instance starts as not active, so a newly created mode stays inactive until a
        /// switch activates it.
        /// </summary>
        private void Awake()
        {
            GameModeState = GameModeState.eNotActive;
        }
        public virtual void OnNotActive()
        {
        }
        public virtual void OnActive()
        {
        }
        public virtual void OnPreparing()
        {
        }
        public virtual void OnUnloading()
        {
        }
    }
}
