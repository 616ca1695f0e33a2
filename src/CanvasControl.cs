/*
 * Holds a canvas, a dialog-order flag and a name-keyed dictionary of DialogController; its
 * properties fetch the canvas's world camera and search for a child CanvasScaler on every access.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CanvasControl : MonoBehaviour
{
    public Canvas MyCanvas;
    public bool UseDialogSortOrder;

    public Dictionary<string, DialogController> Dialogs = new Dictionary<string, DialogController>();

    public Camera MyCamera
    {
        get { return MyCanvas.worldCamera; }
    }

    public CanvasScaler Scalar
    {
        get { return gameObject.GetComponentInChildren<CanvasScaler>(); }
    }
}
