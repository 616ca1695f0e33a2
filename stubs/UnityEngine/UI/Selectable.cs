// Stand-in for the Unity engine (UnityEngine.UI): Selectable — the interactable switch of a control
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>
        /// Whether the control reacts to input now: interactable, enabled and active, and no CanvasGroup
        /// above it has switched interaction off.
        /// </summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable || !isActiveAndEnabled)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                    return false;
            }
            return true;
        }
    }
}
