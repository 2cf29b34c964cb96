/*
 * Shows a frame rate on screen: Update counts frames and every quarter second multiplies the count
 * by four, and OnGUI draws the latest value.
 */
using UnityEngine;

[AddComponentMenu("Utils/FPS Counter")]
public class FPSCounter : MonoBehaviour
{
	private int frameCount = 0;
	private float nextUpdate = 0f;
	private float updateRate = 4.0f;
	private int fps = 0;
	
	private Rect rec = new Rect(400,0,100,100);

	void Update()
	{
		frameCount++;
		if (Time.time > nextUpdate)
		{
			nextUpdate = Time.time + 1f / updateRate;
			fps = (int)(frameCount * updateRate);
			frameCount = 0;
		}
	}
	
	void OnGUI()
	{
		GUI.Label(rec, fps.ToString());
	}
}
