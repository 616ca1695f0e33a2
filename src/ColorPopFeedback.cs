/*
 * Shows a correct or incorrect mark for ShowTime seconds, then hands itself back to its
 * ColorPopLocation, or destroys itself if it has none. Each Setup stops the timer from any earlier
 * Setup, so reusing the object restarts the full delay.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Red;

public class ColorPopFeedback : MonoBehaviour
{
    public RectTransform RectRef;
    public GameObject Correct;
    public GameObject Incorrect;

    private IEnumerator _show;
    private ColorPopLocation _location;
    public float ShowTime = 1;

    public void Setup(ColorPopLocation location, bool isCorrect)
    {
        _location = location;

        Correct.SetActive(isCorrect);
        Incorrect.SetActive(!isCorrect);

        if (_show != null)
        {
            StopCoroutine(_show);
            _show = null;
        }

        _show = Show();
        StartCoroutine(_show);
    }

    private IEnumerator Show()
    {
        yield return new WaitForSeconds(ShowTime);
        Despawn();
    }

    public void Despawn()
    {
        // An object that is not active in the hierarchy is left alone, so nothing is handed back
        // or destroyed twice through this path.
        if (this.gameObject.activeInHierarchy)
        {
            if (_location != null)
                _location.DespawnFeedback(this);
            else
                Destroy(this.gameObject);
        }
    }
}
