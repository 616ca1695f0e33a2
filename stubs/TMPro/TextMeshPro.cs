// Stand-in for TextMesh Pro (TMPro): a text component that holds its text and draws nothing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}
