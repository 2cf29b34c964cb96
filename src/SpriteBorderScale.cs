/*
 * Resizes a framed sprite group in Awake, in edit mode as well as play mode, from the order of its
 * child transforms. Children at indices 1–4 are scaled to cancel the root's world scale. The
 * paired pieces at 5/7, 6/8 and the piece at 9 are stretched to span the gaps measured between
 * those first pieces.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class SpriteBorderScale : MonoBehaviour {
	
	public Transform[] sprites;
	
	// Use this for initialization
	void Awake () {
		// Index 0 is this object's own transform, and the hardcoded indices below depend on child
		// order; fewer than ten transforms throws.
		sprites = transform.GetComponentsInChildren<Transform>();
		
		float minHeight;
		Vector3 bottomLeftMax;
		Vector3 topLeftMin;
		Vector3 bottomRightMin;
		
		
		Transform BL = sprites[1];
		
		
		Vector3 scale;
		
		// Inverting the root's world scale keeps these children at unscaled world size; a root
		// scale of 2 gives a local scale of 0.5.
		scale = new Vector3(1f / sprites[0].lossyScale.x, 1f / sprites[0].lossyScale.y, 1f / sprites[0].lossyScale.z);
		
		sprites[4].localScale = scale;
		sprites[3].localScale = scale;
		sprites[2].localScale = scale;
		BL.localScale = scale;
		
		minHeight = sprites[5].GetComponent<SpriteRenderer>().sprite.rect.height * 1 / 100f;
		bottomLeftMax = sprites[0].InverseTransformPoint( sprites[1].renderer.bounds.max );
		topLeftMin = sprites[0].InverseTransformPoint( sprites[2].renderer.bounds.min );
		
		Transform Right = sprites[5];
		
		// The vertical stretch is the root-local gap between pieces 1 and 2 divided by minHeight;
		// a gap of 3 with a minHeight of 0.5 gives 6.
		scale = new Vector3((1f / sprites[0].lossyScale.x), 
		((topLeftMin.y - bottomLeftMax.y) / minHeight),  
		(1f / sprites[0].lossyScale.z));
		
		sprites[7].localScale = scale;
		Right.localScale = scale;
		
		
		bottomRightMin = sprites[0].InverseTransformPoint(sprites[4].renderer.bounds.min);
		
		Transform Top = sprites[6];
		scale = new Vector3(((bottomRightMin.x - bottomLeftMax.x) / minHeight), 1f / sprites[0].lossyScale.y, 1f / sprites[0].lossyScale.z);
		
		sprites[8].localScale = scale;
		Top.localScale = scale;
		
		Transform Fill = sprites[9];
		
		Fill.localScale = new Vector3(((bottomRightMin.x - bottomLeftMax.x) / minHeight), ((topLeftMin.y - bottomLeftMax.y) / minHeight), 1f / sprites[0].lossyScale.z);
	}
}
