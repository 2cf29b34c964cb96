/*
 * Returns this object, or its parent when destroyParent is set and a parent exists, to ObjectPool.
 * Being private, DestroyCommand can only be reached through Unity's name-based calls such as
 * SendMessage or animation events.
 */
using UnityEngine;

public class DestroyObjectCommand : MonoBehaviour {
	
	public bool destroyParent = true;
	
	private void DestroyCommand()
	{
		if(destroyParent && transform.parent != null)
		{
			ObjectPool.DestroyObjectInPool(transform.parent.gameObject);
		}
		else
		{
			ObjectPool.DestroyObjectInPool(gameObject);
		}
	}
}
