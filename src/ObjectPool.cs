/*
 * Pool of inactive copies per prefab, keyed by GameObject name. InstantiateObjectInPool reuses an
 * inactive copy or grows the list by one, and DestroyObjectInPool deactivates a copy and parks it
 * at outVector. The static methods go through instance, which is set in Awake, so they need a pool
 * in the scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool : MonoBehaviour
{
	public static ObjectPool instance;
	public bool isReady;
	
	private Vector3 outVector = new Vector3(150f, 0, 0);
	
	private Dictionary<string, List<GameObject>> pooledObjects;
	
	private void Awake()
	{
		instance = this;
		pooledObjects = new Dictionary<string, List<GameObject>>();
	}

	private void AddObjectToPool(GameObject objectToAdd, int count)
	{
		if (count <= 0) return;
		
		if (!pooledObjects.ContainsKey(objectToAdd.name))
		{
			pooledObjects[objectToAdd.name] = new List<GameObject>();
			for (int i=0; i<count; i++)
			{
				var newObj = (GameObject)Instantiate(objectToAdd);
				newObj.SetActive(false);
				// Copies take the prefab's name without Unity's "(Clone)" suffix, so a copy passed
				// back in maps to the same list.
				newObj.name = objectToAdd.name;
				pooledObjects[objectToAdd.name].Add(newObj);
			}
		}
		else
		{
			for (int i=0; i<count; i++)
			{
				var newObj = (GameObject)Instantiate(objectToAdd);
				newObj.SetActive(false);
				newObj.name = objectToAdd.name;
				pooledObjects[objectToAdd.name].Add(newObj);
			}
		}
	}

	public static void SetObjectCapacity(GameObject obj, int newCapacity)
	{
		instance.SetObjectCapacity2(obj, newCapacity);
	}
	
	private void SetObjectCapacity2(GameObject obj, int newCapacity)
	{
		if (!pooledObjects.ContainsKey(obj.name))
		{
			AddObjectToPool(obj, newCapacity);
		}
		else
		{
			// The pool only grows: with 3 copies and a capacity of 5 it adds 2, while a smaller
			// capacity gives a count of zero or less, which adds nothing.
			AddObjectToPool(obj, newCapacity - pooledObjects[obj.name].Count);
		}
	}
	
	public static GameObject InstantiateObjectInPool(GameObject obj, 
		Vector3 position,
		Quaternion rotation)
	{
		return instance.InstantiateObjectInPool2(obj, position, rotation);
	}
	
	private GameObject InstantiateObjectInPool2(GameObject objectToInstantiate, 
		Vector3 position,
		Quaternion rotation)
	{
		GameObject newObj = null;
		if (pooledObjects.ContainsKey(objectToInstantiate.name))
		{
			for (int i=0; i<pooledObjects[objectToInstantiate.name].Count; i++)
			{
				// The loop has no break, so the last inactive copy in the list is the one taken.
				if (!pooledObjects[objectToInstantiate.name][i].activeInHierarchy) 
				{
					newObj = pooledObjects[objectToInstantiate.name][i];
				}
			}
		}
		
		if (newObj == null)
		{
			AddObjectToPool(objectToInstantiate, 1);
			// The copy just added is the last element of the list.
			newObj = pooledObjects[objectToInstantiate.name][pooledObjects[objectToInstantiate.name].Count-1];
		}

		newObj.transform.position = position;
		newObj.transform.rotation = rotation;
		
		// Position and rotation are set before activation, so OnEnable handlers already see where
		// the object was placed.
		newObj.SetActive(true);
		
		return newObj;
	}
	
	public static void DestroyObjectInPool(GameObject obj)
	{
		instance.DestroyObjectInPool2(obj);
	}
	
	private void DestroyObjectInPool2(GameObject obj)
	{
		obj.SetActive(false);
		obj.transform.position = outVector;
	}
}
