/*
 * Applies the configured sorting layer and order to this object's renderer once, on Awake, if it
 * has a renderer.
 */
using UnityEngine;

public class RendererSortingLayer : MonoBehaviour 
{
	public int sortingLayerID;
	public int orderInLayer;

	private void Awake()
	{
		if (renderer)
		{
			renderer.sortingLayerID = sortingLayerID;
			renderer.sortingOrder = orderInLayer;
		}
	}
}
