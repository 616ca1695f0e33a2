/*
 * Switches a marker between an empty look and a colored look whose fill color is set separately;
 * IsEmpty records which look is current.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPopMarker : MonoBehaviour
{
    public GameObject Empty;
    public GameObject Colored;
    public Image Fill;

    [EditorReadOnly]
    public bool IsEmpty = false;

    public void SetColor(Color color)
    {
        Fill.color = color;
    }

    public void SetEmpty(bool isEmpty)
    {
        this.IsEmpty = isEmpty;
        Colored.SetActive(!isEmpty);
        Empty.SetActive(isEmpty);
    }
}
