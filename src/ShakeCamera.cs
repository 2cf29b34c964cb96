/*
 * Shakes the camera's local position as a damped spring along one axis, stepped in FixedUpdate.
 * Once both position and speed fall below cminPos, it snaps back to initPos. Powered shakes are
 * ignored until one second after Start, unless shakeOnStart is set.
 */
using UnityEngine;

public class ShakeCamera : MonoBehaviour 
{
	private const float cminPos = 0.05f;

	public Vector2 posSpeed = new Vector2(0,100);
	public float frequency = 100;
	public float fadeOutFactor = 0.9f;
	public bool shakeOnStart;
	private bool shkeEnabled;

	private Vector3 initPos;
	private Vector3 axis;
	private float curPos;
	private float curPosSpeed;
	private bool posover = true;

	private void Start()
	{
		initPos = transform.localPosition;
		if (shakeOnStart) 
		{
			shkeEnabled = true;
			ShakeCameraNow();
		}
		else 
			Invoke("EnableShaking", 1);
	}
	
	private void EnableShaking()
	{
		shkeEnabled = true;
	}

	private void FixedUpdate()
	{
		float deltaTime = Time.fixedDeltaTime;

		if (!posover) 
		{
			if (Mathf.Abs(curPos) < cminPos && Mathf.Abs(curPosSpeed) < cminPos) 
			{
				transform.localPosition = initPos;
				curPos = 0;
				curPosSpeed = 0;
				posover = true;
			} 
			else 
			{
				transform.localPosition = initPos + curPos * axis;
				// Spring step: with a 0.02 s fixed step and a start speed of 10, damping brings
				// the speed to 9 and the position to 0.18 after the first step.
				curPosSpeed += (-curPos) * frequency * deltaTime;
				curPosSpeed *= fadeOutFactor;
				curPos += curPosSpeed * deltaTime;
			}
		}
	}
	
	public void ShakeCameraNow()
	{
		axis = posSpeed.normalized;
		curPosSpeed = posSpeed.magnitude;
		curPos = 0;
		posover = false;
	}
	
	public void ShakeCameraNow(float power)
	{
		if(!shkeEnabled)
			return;
		posSpeed = Random.insideUnitCircle.normalized * power;
		// A new shake replaces the current one only when it is faster, so a weak shake cannot cut
		// a strong one short. posSpeed is overwritten here, so the inspector value only drives a
		// shake made before the first powered one.
		if (Mathf.Abs(curPosSpeed) < posSpeed.magnitude)
			ShakeCameraNow();
	}
}
