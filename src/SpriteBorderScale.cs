using UnityEngine;

/// <summary>
/// This runs in the editor as well, so the frame shows its fitted layout without entering play
/// mode.
/// </summary>
[ExecuteInEditMode()]
public class SpriteBorderScale : MonoBehaviour {
	
	public Transform[] sprites;
	
	// Use this for initialization
	void Awake () {
		// The result includes this transform at index 0, followed by the children in hierarchy
		// order, so indices 1-9 depend on how the children are ordered.
		sprites = transform.GetComponentsInChildren<Transform>();
		
		float minHeight;
		Vector3 maxRightTop;
		Vector3 minLeftBottom;
		Vector3 minHMaxRT;
		Vector3 minLBmaxV;
		
		
		Transform BR = sprites[1];
		
		
		float Temp_x = 1f;
		float Temp_y;
		float Temp_z;
		Vector3 tempV;
		
		Temp_y = 1f;
		Temp_z = 1f;
		// Dividing by the root's lossy scale cancels the parent's scale, so corners keep their
		// native size. For example, a root scale of 2 gives each corner a local scale of 0.5.
		tempV = new Vector3(Temp_x / sprites[0].lossyScale.x, Temp_y / sprites[0].lossyScale.y, Temp_z / sprites[0].lossyScale.z);
		
		sprites[4].localScale = tempV;
		sprites[3].localScale = tempV;
		sprites[2].localScale = tempV;
		BR.localScale = tempV;
		
		// Sprite pixel height divided by 100, the default pixels per unit. A 32 px edge sprite
		// gives 0.32 world units.
		minHeight = sprites[5].GetComponent<SpriteRenderer>().sprite.rect.height * 1 / 100f;
		maxRightTop = sprites[0].InverseTransformPoint( sprites[1].renderer.bounds.max );
		minLeftBottom = sprites[0].InverseTransformPoint( sprites[2].renderer.bounds.min );
		
		Transform Right = sprites[5];
		Temp_x = 1f;
		Temp_y = 1f;
		Temp_z = 1f;
		
		// The side edges are stretched vertically to cover the gap between the corner bounds,
		// measured in the root's local space.
		tempV = new Vector3((Temp_x / sprites[0].lossyScale.x), 
		((minLeftBottom.y - maxRightTop.y) / minHeight),  
		(Temp_z / sprites[0].lossyScale.z));
		
		sprites[7].localScale = tempV;
		Right.localScale = tempV;
		
		
		minHMaxRT = sprites[0].InverseTransformPoint(sprites[1].renderer.bounds.max);
		minLBmaxV = sprites[0].InverseTransformPoint(sprites[4].renderer.bounds.min);
		
		Transform Top = sprites[6];
		// The top and bottom edges stretch to the horizontal gap between the corners. The same
		// minHeight is used here, which assumes the edge sprites are square.
		Temp_x = ((minLBmaxV.x - minHMaxRT.x) / minHeight);
		Temp_y = 1f;
		Temp_z = 1f;
		tempV = new Vector3(Temp_x, Temp_y / sprites[0].lossyScale.y, Temp_z / sprites[0].lossyScale.z);
		
		sprites[8].localScale = tempV;
		Top.localScale = tempV;
		
		Transform Fill = sprites[9];
		Temp_x = ((minLBmaxV.x - minHMaxRT.x) / minHeight);
		Temp_y = ((minLeftBottom.y - maxRightTop.y) / minHeight);
		Temp_z = 1f;
		
		// The fill uses both gaps, so it covers the space between all four corners.
		Fill.localScale = new Vector3(Temp_x, Temp_y, Temp_z / sprites[0].lossyScale.z);
	}
}
