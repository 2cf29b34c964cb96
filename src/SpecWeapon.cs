using UnityEngine;

/// <summary>
/// One special weapon of the level: its prefabs, its HUD button and the state of its strike.
/// </summary>
[System.Serializable]
public class SpecWeapon
{
	public Transform prefab;
	public Transform tail;
	public Transform gizmo;

	[HideInInspector] public GameObject btn_Button;
	[HideInInspector] public GameObject btn_Button_Pressed;
	[HideInInspector] public Rect btnRect;
	[HideInInspector] public SpriteRenderer btn_Reload;

	[HideInInspector] public int numOfBombs;
	[HideInInspector] public bool isAvailable;
	[HideInInspector] public bool isReady = true;
	[HideInInspector] public bool isShooted;
	[HideInInspector] public float StartTime;
	[HideInInspector] public Vector3 position;
	[HideInInspector] public int prefabPosIndx;
	[HideInInspector] public int curValeyIndex;
	public Vector3[][] PrefabPositions;
}
