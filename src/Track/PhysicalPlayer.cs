using UnityEngine;

// The player as the physics sees it.
[RequireComponent(typeof(Rigidbody))]
public class PhysicalPlayer : MonoBehaviour
{
	public Rigidbody Rigidbody { get { return GetComponent<Rigidbody>(); } }
}
