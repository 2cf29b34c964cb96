/*
 * Flashes this object's child sprites: ShowHitGUI sets their alpha back to its starting value, and
 * Update fades it to zero at fadeSpeed per second.
 */
using UnityEngine;

public class BaseHitGUI : MonoBehaviour {
	
	public Transform[] sprtesT;
	SpriteRenderer[] sprites;
	Color color;
	float alfa;
	public float fadeSpeed = 5;
	float initAlfa = 1f;
	
	// Use this for initialization
	void Start () {
		// The starting alpha comes from the first child sprite. alfa starts at 0, so all sprites
		// start hidden. With fadeSpeed 5, a flash from alpha 1 lasts 0.2 s.
		sprites = GetComponentsInChildren<SpriteRenderer>();
		color = sprites[0].color;
		initAlfa = color.a;
		color.a = alfa;
		foreach(SpriteRenderer sprite in sprites) sprite.color = color;
	}
	
	// Update is called once per frame
	void Update () {
		if(alfa > 0)
		{
			alfa = Mathf.Max(0f, alfa - fadeSpeed * Time.deltaTime);
			color.a = alfa;
			foreach(SpriteRenderer sprite in sprites) sprite.color = color;
		}
	}
	
	public void ShowHitGUI(float damage)
	{
		alfa = initAlfa;
	}
}
