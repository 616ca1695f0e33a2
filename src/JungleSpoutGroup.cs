/*
 * Initializes each listed spout with the shared EnvironmentMap at Start, and skips all of them
 * when no location manager exists.
 */
using System.Collections.Generic;

using UnityEngine;

public class JungleSpoutGroup : MonoBehaviour 
{
    #region Public Variables

    public EnvironmentMap Environment;

    public List<JungleSpout> Spouts;

    #endregion

    #region Unity Methods

    private void Start () 
    {
        if (Managers.LocationManager == null)
        {
            return;
        }
        for (int i= 0; i < Spouts.Count; ++i)
        {
            Spouts[i].Initialize(Environment);
        }
    }
    
    private void Update () 
    {

	}

    #endregion

}
