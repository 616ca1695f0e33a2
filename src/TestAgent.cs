using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Steers its NavMeshAgent toward Target every frame; Target must be set.
/// </summary>
public class TestAgent : MonoBehaviour
{
    private NavMeshAgent _agent;
    public Transform Target;

    // Use this for initialization

	void Start ()
    {
        _agent = GetComponent<NavMeshAgent>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        _agent.SetDestination(Target.position);
	}
}
