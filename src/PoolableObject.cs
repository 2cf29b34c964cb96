/*
 * Restores the initial colours of this object's sprites and its child sprites whenever it is
 * disabled, so a pooled object faded during use comes back unfaded.
 */
using UnityEngine;

public class PoolableObject : MonoBehaviour 
{
	private Color[] initSpriteColors;
	private SpriteRenderer[] spriteRenderers;

	private void Awake()
	{
		spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
		if (spriteRenderers != null && spriteRenderers.Length > 0)
		{
			initSpriteColors = new Color[spriteRenderers.Length];
			for (int i=0; i<initSpriteColors.Length; i++)
			{
				initSpriteColors[i] = spriteRenderers[i].color;				
			}
		}
	}
	
	private void OnDisable()
	{
		if (initSpriteColors != null)
		{
			for (int i=0; i<initSpriteColors.Length; i++)
			{
				spriteRenderers[i].color = initSpriteColors[i];				
			}
		}
	}
}
