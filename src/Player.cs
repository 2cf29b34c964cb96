/*
 * Keeps player progress and settings in PlayerPrefs under keys prefixed with playerName.
 * curPlayerInstance lazily finds or creates the Player. The setters change a field and save that
 * key at once, and OnDestroy saves everything. PlayerProperty holds an upgrade's level, price and
 * unlock rule, and propMath turns a level into stat values.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class propMath
{
	public string name;
	public float start;
	public float delta;
	public string measure;
}

[System.Serializable]
public class PlayerProperty
{
	public string name;
	public string description;

	public int level; // variable
	
	public int CurPrice
	{
		// Price of the next purchase: start 100 and delta 50 at level 2 give 200.
		get { return startPrice + level*priceDelta; }
	}
	
	public int maxLevel;

	public int 		startPrice;
	public int 		priceDelta;

	public string 	unlockCondition;
	
	public propMath[] Math;

	public float[] GetValues(bool nextLevel = false)
	{
		float[] Values;
		int val = level;
		if (nextLevel) val++;
		if (Math != null)
		{
			Values = new float[Math.Length];
			for (int i=0; i<Math.Length; i++)
			{
				// Level 0 gives 0 through the Min factor; above that, the value is start plus
				// delta per level after the first. With start 10 and delta 5, level 1 gives 10 and
				// level 3 gives 20. nextLevel previews the following level.
				Values[i] = (Math[i].start+Math[i].delta*(val-1))*Mathf.Min(1,val);
			}
		}
		else
		{
			Values = new float[0];
		}

		return Values;
	}
}

public class Player : MonoBehaviour 
{
	private static Player _curPlayerInstance = null;
	public static Player curPlayerInstance
	{
		get
		{
			if (_curPlayerInstance == null)
			{
				// A Player already in the scene is returned as it is, without loading prefs; only
				// one built from the Resources prefab loads them.
				_curPlayerInstance = FindObjectOfType<Player>();
				if (_curPlayerInstance != null) 
				{
					return _curPlayerInstance;
				}
				
				_curPlayerInstance = (Player)Instantiate(Resources.Load<Player>("Player"));
				_curPlayerInstance.LoadPropsFromPref();
				return _curPlayerInstance;
			}
			else 
			{
				return _curPlayerInstance;
			}
		}
	}

	public string playerName;

	public int money;
	public int stage;
	public bool muteSound;
	public bool muteMusic;
	public int quality;

	public List<PlayerProperty> properties;

	public Dictionary<string, PlayerProperty> propsByName;

	public static Player ResetPlayerProgress()
	{
		bool muteSound = curPlayerInstance.muteSound;
		bool muteMusic = curPlayerInstance.muteMusic;
		int  quality = curPlayerInstance.quality;
		// DestroyImmediate runs OnDestroy, which saves the old progress. DeleteAll comes after it,
		// so that save is wiped too, along with every other PlayerPrefs key.
		if (_curPlayerInstance != null)
		{
			DestroyImmediate(_curPlayerInstance.gameObject);
			_curPlayerInstance = null;
		}
		PlayerPrefs.DeleteAll();
		// The fresh copy keeps the prefab defaults, plus only the three settings carried over.
		_curPlayerInstance = (Player)Instantiate(Resources.Load<Player>("Player"));
		_curPlayerInstance.muteSound = muteSound;
		_curPlayerInstance.muteMusic = muteMusic;
		_curPlayerInstance.quality = quality;
		return _curPlayerInstance;
	}

	public void LoadPropsFromPref()
	{	
		// Each field keeps its prefab value when its key is missing, and the GetInt defaults are
		// never reached.
		if (PlayerPrefs.HasKey(playerName + "_money"))
			money = PlayerPrefs.GetInt(playerName + "_money", 500);
		if (PlayerPrefs.HasKey(playerName + "_stage"))
			stage = PlayerPrefs.GetInt(playerName + "_stage", 1);
		if (PlayerPrefs.HasKey(playerName + "_muteMusic"))
			muteMusic = bool.Parse(PlayerPrefs.GetString(playerName + "_muteMusic", "false"));
		if (PlayerPrefs.HasKey(playerName + "_muteSound"))
			muteSound = bool.Parse(PlayerPrefs.GetString(playerName + "_muteSound", "false"));
		if (PlayerPrefs.HasKey(playerName + "_quality"))
			quality = PlayerPrefs.GetInt(playerName + "_quality", 0);

		foreach(PlayerProperty property in properties)
		{
			if (PlayerPrefs.HasKey(playerName + "_" + property.name + "_level"))
				property.level = PlayerPrefs.GetInt(playerName + "_" + property.name + "_level", 0);		
		}
	}
	
	public void SavePropsPref()
	{
		SavePropsPref("money");
		SavePropsPref("stage");
		SavePropsPref("muteMusic");
		SavePropsPref("muteSound");
		SavePropsPref("quality");
		foreach(PlayerProperty property in properties)
		{
			SavePropsPref(property);
		}
	}
	
	public void SavePropsPref(PlayerProperty property)
	{
		PlayerPrefs.SetInt(playerName + "_" + property.name + "_level", property.level);
	}
	
	public void SavePropsPref(string str)
	{
		// Any other string saves nothing.
		if (str == "money") PlayerPrefs.SetInt(playerName + "_money", money);
		if (str == "stage") PlayerPrefs.SetInt(playerName + "_stage", stage);
		if (str == "muteMusic") PlayerPrefs.SetString(playerName + "_muteMusic", muteMusic.ToString());
		if (str == "muteSound") PlayerPrefs.SetString(playerName + "_muteSound", muteSound.ToString());
		if (str == "quality") PlayerPrefs.SetInt(playerName + "_quality", quality);
	}
	
	public void SetMoney(int value)
	{
		money = value;
		SavePropsPref("money");
	}
	
	public void SetStage(int value)
	{
		stage = value;
		SavePropsPref("stage");
	}
	public void MuteMusic(bool value)
	{
		muteMusic = value;
		SavePropsPref("muteMusic");
	}
	public void MuteSound(bool value)
	{
		muteSound = value;
		SavePropsPref("muteSound");
	}
	public void SetQuality(int value)
	{
		quality = value;
		SavePropsPref("quality");
	}

	public void SetPropLevel(PlayerProperty property, int level)
	{
		// A maxLevel of 0 or less means no cap; with maxLevel 5, asking for level 7 stores 5.
		if (property.maxLevel > 0 && level >= property.maxLevel)
		{
			property.level = property.maxLevel;
		}
		else
		{
			property.level = level;
		}
		SavePropsPref(property);
	}

	private void Awake()
	{
		propsByName = new Dictionary<string, PlayerProperty>(properties.Count);
		foreach (PlayerProperty prop in properties)
		{
			// Add throws on duplicate property names.
			propsByName.Add(prop.name, prop);
		}
	}
	
	private void OnDestroy()
	{
		SavePropsPref();
	}
	
	public PlayerProperty GetPropByName(string name)
	{
		if (propsByName != null && propsByName.ContainsKey(name))
		{
			return propsByName[name];
		}
		else
		{
			return null;
		}
	}

	public bool isPropLocked(PlayerProperty property)
	{
		// Conditions are "name>level" pairs joined by ';', with spaces ignored. The property is
		// locked while any named property's level is below its number, so "Armor>2" is met at
		// Armor level 2.
		if (property.unlockCondition == string.Empty) return false;

		string[] conds = property.unlockCondition.Replace(" ", string.Empty).Split(';');
		bool locked = false;
		foreach (string cond in conds)
		{
			string[] cur = cond.Split('>');
			PlayerProperty required = GetPropByName(cur[0]);
			if (required.level < int.Parse(cur[1]))
				locked = true;
		}
		
		return locked;
	}

	public Dictionary<string, string> getLockPropsMap(PlayerProperty property)
	{
		// Maps each required property name to its level, kept as text.
		string[] conds = property.unlockCondition.Replace(" ", string.Empty).Split(';');
		Dictionary<string, string> props = new Dictionary<string, string>();
		foreach (string cond in conds)
		{
			string[] cur = cond.Split('>');
			props.Add(cur[0], cur[1]);
		}
		
		return props;
	}
}
