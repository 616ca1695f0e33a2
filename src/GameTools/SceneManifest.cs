/*
 * Asset naming the main scene a game mode loads and the additive scenes loaded on top of it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameTools
{
    [CreateAssetMenu(fileName = "_SM", menuName = "Util/SceneManifest", order = 1)]
    public class SceneManifest : ScriptableObject
    {
        #region VARIABLES

        /// <summary>
        /// Passed straight to LoadSceneAsync; its text after the last slash is compared with the
        /// active scene's name.
        /// </summary>
        [SerializeField]
        private string m_mainScene;
        [SerializeField]
        private List<string> m_additiveScenes;

        #endregion
        #region PROPERTIES

        public string MainScene
        {
            get { return m_mainScene; }
            set { m_mainScene = value; }
        }

        public List<string> AdditiveScenes
        {
            get { return m_additiveScenes; }
            set { m_additiveScenes = value; }
        }

        #endregion
    }
}
