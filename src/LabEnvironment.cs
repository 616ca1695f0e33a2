/*
 * Lab environment map that, on Enter, moves every character to a random navigation mesh point
 * inside the navigable bounds, then runs the base Enter.
 */
using Red;
using UnityEngine;
using UnityEngine.AI;

public class LabEnvironment : EnvironmentMap
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public LabEnvironment()
        : base()
    {
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Terminate()
    {
        base.Terminate();
    }

    public override void Enter(System.Action endAction)
    {
   
        foreach (Character character in Characters)
        {
            var pos = Vector3.zero;
            var max = NavigableBounds.bounds.max;
            var min = NavigableBounds.bounds.min;
          
            pos.x = Random.Range(min.x, max.x);
            // Points are picked on the y=0 plane within the bounds' x and z range, then snapped to
            // the nearest NavMesh point within 5 units; a character with no mesh point that close
            // keeps its position.
            pos.y = 0;
            pos.z = Random.Range(min.z, max.z);

            NavMeshHit hit;
            float maxDistance = 5.0f;
            if (NavMesh.SamplePosition(pos, out hit, maxDistance, NavMesh.AllAreas))
            {
                character.transform.position = hit.position;
            }
        }

        // Placement finishes before base.Enter is called.
        base.Enter(endAction);
    }

	void Update () {
		
	}
}
