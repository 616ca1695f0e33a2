// Stand-in for the Unity engine (UnityEngine.UI): InputField — holds its text; no keyboard here
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
