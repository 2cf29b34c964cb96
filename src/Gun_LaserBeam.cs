/*
 * Stretches a sprite between two points: it is centred at their midpoint, turned to their angle
 * and scaled along x to their distance.
 */
using UnityEngine;

public class Gun_LaserBeam : MonoBehaviour
{
	public Vector3 startPos;
	public Vector3 endPos;
	
	private float angle;
	
	public void SetPosition(int index, Vector3 pos)
	{
		if (index == 0) startPos = pos; else endPos = pos;
		PositionsUpdeted();
	}
	
	private void PositionsUpdeted()
	{
		transform.position = Vector3.Lerp(startPos, endPos, 0.5f);

		// Vector3.Angle is unsigned, so the sign comes from y: from (0,0) to (3,-4) gives position
		// (1.5,-2), about -53 degrees and x scale 5.
		angle = Vector3.Angle((endPos-startPos).normalized, Vector3.right);
		if (endPos.y < startPos.y) angle = -angle;
		transform.eulerAngles = new Vector3(0,0,angle);

		transform.localScale = new Vector3((endPos-startPos).magnitude, transform.localScale.y, transform.localScale.z);
	}
}
