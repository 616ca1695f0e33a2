// Stand-in for the Unity engine (UnityEngine.UI): Dropdown — its option texts and the chosen option's index
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [SerializeField] private List<string> m_Options = new List<string>();
        [SerializeField] private int m_Value;

        /// <summary>The chosen option's index, kept within the options (0 when there are none).</summary>
        public int value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1)); }
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options);
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }
    }
}
