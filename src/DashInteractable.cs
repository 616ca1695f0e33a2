/*
 * Base for run objects; by default, collisions do nothing and nothing is collected.
 */
using UnityEngine;

public class DashInteractable : MonoBehaviour
{
	public virtual void Collide(Vector3 normal)
    {
    }

    public virtual bool Collect()
    {
        return false;
    }
}
