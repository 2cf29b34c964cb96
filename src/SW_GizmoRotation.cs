/*
 * Spins this object about its local back axis at rotSpeed degrees per second.
 */
using UnityEngine;

public class SW_GizmoRotation : MonoBehaviour 
{
	public float rotSpeed;
	
	private void Update()
	{
		transform.Rotate(Vector3.back, rotSpeed*Time.deltaTime, Space.Self);
	}
}
