/*
 * Loops a breathing animation in one tween set tagged "billows". Each billow gets a track that
 * squashes it to 75% height and back, and each ring gets a track that moves it down 0.2 units and
 * back, each step taking 1.5 seconds. The set's end action calls Cycle again, and OnDestroy kills
 * the tag.
 */
using System.Collections.Generic;
using UnityEngine;
using Red;

public class BillowsBehavior : MonoBehaviour
{
    public List<Transform> Billows;
    public List<Transform> Rings;
    public float CyclesPerMinute;
    public float Magnitude;

    void Start()
    {
        Cycle();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnDestroy()
    {
        RedTween.KillTweensWithTag("billows");
    }

    void Cycle()
    {
        var set = RedTween.CreateSet("billows");

        for (int i = 0; i < Billows.Count; i++)
        {
            set.Track(i, true).AddScaleTo(Billows[i].gameObject, new Vector3(1, .75f, 1), 1.5f, EaseType.EaseInOutQuad);
            set.Track(i, true).AddScaleTo(Billows[i].gameObject, Vector3.one, 1.5f, EaseType.EaseInOutQuad);
        }

        for (int i = 0; i < Rings.Count; i++)
        {
            // Rings take tracks after the billows: with 3 billows, ring 0 uses track 3.
            int index = i + Billows.Count;
            set.Track(index, true).AddLocalMoveBy(Rings[i].gameObject, new Vector3(0, -.2f, 0), 1.5f, EaseType.EaseInOutQuad, null);
            set.Track(index, true).AddLocalMoveBy(Rings[i].gameObject, new Vector3(0, .2f, 0), 1.5f, EaseType.EaseInOutQuad, null);
        }

        set.SetEndAction(Cycle);
        set.Play();
    }
}
