using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks one random tint at start; an empty Tints list leaves the sprite color as it is.
/// </summary>
public class HabitatTintable : MonoBehaviour {
    public List<Color> Tints;
    public SpriteRenderer Sprite;
    // Use this for initialization
    void Start () {
        if (Tints.Count > 0) {
            int index = Random.Range (0, Tints.Count);
            Sprite.color = Tints[index];
        }
    }

    // Update is called once per frame
    void Update () {

    }
}
