using UnityEngine;

/// <summary>
/// Objects carrying this component are recognised by chomp triggers as a predicted drop.
/// </summary>
public class TreatDropPredictor : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
