/*
 * Draws an immediate-mode GUI from a serialized tree of CustomGUIElement. Awake walks the tree
 * depth first: it numbers the elements, indexes named ones, groups toggles, clones their materials
 * and builds a scaled copy of the skin. OnGUI then draws each root and, recursively, its children.
 * Rects are percentages of the screen or of the parent's rect. Clicks and toggle changes send the
 * element's OnMessage to GUIEventHandlerObject, or to this object if that is null.
 * ExecuteInEditMode makes it run in the editor as well.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CustomGUIElement
{
	public string name;
	public int ID;
	public CustomGUIType type;
	public Rect rect;
	public string styleName;
	public string text;
	public Texture texture;
	public Rect textureRect;
	public Material texMaterial;
	public CustomGUITextureProp proportions;
	public int toggleGroup;
	public bool toggleState;
	public string OnMessage;
	public Transform animationController;
	public bool isEnabled;
	public bool isActive;
	public bool isLocked;
	/// <summary>
	/// Children are drawn after their parent. Their parent links are set by CollectElements and by
	/// the copy constructor.
	/// </summary>
	public List<CustomGUIElement> chidren;
	public CustomGUIElement parent;
	public bool preserveApect;
	
	public CustomGUIElement()
	{
		name = string.Empty;
		ID = 0;
		type = CustomGUIType.button;
        rect = new Rect(45, 48, 10, 4);
		styleName = string.Empty;
		text = string.Empty;
		texture = null;
		textureRect = new Rect(0, 0, 50, 50);
		texMaterial = null;
		proportions = CustomGUITextureProp.small;
		toggleGroup = 0;
		toggleState = false;
		OnMessage = string.Empty;
		isEnabled = true;
		isActive = true;
		isLocked = false;
		chidren = new List<CustomGUIElement>();
		parent = null;
		preserveApect = false;
	}	
	
	/// <summary>
	/// Deep copy: children are copied recursively and re-parented to the new element, but this
	/// element's own parent still points to the source's parent.
	/// </summary>
	public CustomGUIElement(CustomGUIElement sourceToCopy)
	{
		name = sourceToCopy.name;
		ID = sourceToCopy.ID;
		type = sourceToCopy.type;
		rect = sourceToCopy.rect;
		styleName = sourceToCopy.styleName;
		text = sourceToCopy.text;
		texture = sourceToCopy.texture;
		textureRect = sourceToCopy.textureRect;
		texMaterial = sourceToCopy.texMaterial;
		proportions = sourceToCopy.proportions;
		toggleGroup = sourceToCopy.toggleGroup;
		toggleState = sourceToCopy.toggleState;
		OnMessage = sourceToCopy.OnMessage;
		isEnabled = sourceToCopy.isEnabled;
		isActive = sourceToCopy.isActive;
		isLocked = sourceToCopy.isLocked;
		parent = sourceToCopy.parent;
		preserveApect = sourceToCopy.preserveApect;
		
		chidren = new List<CustomGUIElement>();		
		foreach(CustomGUIElement child in sourceToCopy.chidren)
		{
			CustomGUIElement newChild = new CustomGUIElement(child);
			chidren.Add(newChild);
			newChild.parent = this;
		}
	}
	
	/// <summary>
	/// Used only for editor display and hidden in the Inspector.
	/// </summary>
	[HideInInspector]
	public Color InspectorColor = Color.white;
	[HideInInspector]
	public bool foldOpened = true;
}

[ExecuteInEditMode]
public class CustomGUIComposer : MonoBehaviour {

	public List<CustomGUIElement> Elements;
	public GUISkin skin;
	public int lastID;
	public int guiDepth;
	public GameObject GUIEventHandlerObject;	
	
	private GUIStyle styleTmp;
	Dictionary<string, CustomGUIElement> ElementsByName;
	public Dictionary<int, List<CustomGUIElement>> ToggleGroups;
	private GUISkin skinCopy;
	
	/// <summary>
	/// Turns a percentage rect into pixels. For example, (45,48,10,4) on a 1600x900 screen gives
	/// (720,432,160,36).
	/// </summary>
	static Rect RelToAbs(Rect rect, bool aspect = false)
	{		
		return new Rect(rect.xMin*Screen.width/100, 
						rect.yMin*Screen.height/100, 
						rect.width*Screen.width/100, 
						rect.height*Screen.height/100);
	}
	
	/// <summary>
	/// Places rect inside relativeTo, using percentages of relativeTo's size, and offsets it from
	/// relativeTo's top-left corner.
	/// </summary>
	Rect RelToAbs2(Rect rect, Rect relativeTo)
	{
		return new Rect(relativeTo.xMin + relativeTo.width*rect.xMin/100f, 
						relativeTo.yMin + relativeTo.height*rect.yMin/100f, 
						rect.width*relativeTo.width/100f, 
						rect.height*relativeTo.height/100f);		
	}
	
	/// <summary>
	/// Walks up through the parents recursively. With preserveApect, the height is divided by
	/// max(0.95, 1.6 / screen aspect) and y moves by half the height change, so the element stays
	/// vertically centred. At 16:9 the factor is clamped to 0.95 (about 5% taller); at 4:3 it is
	/// 1.2 (about 83% of the height).
	/// </summary>
	public static Rect GetElementAbsRect(CustomGUIElement element)
	{
		float fixedAspect = 1.6f;
		float gameAspect = 1f*Screen.width/Screen.height;	
		float aspectM = 1;
		if(element.preserveApect) aspectM = Mathf.Max(0.95f, fixedAspect/gameAspect);
		if(element.parent != null)
		{
			Rect parenrRect = GetElementAbsRect(element.parent);
			return new Rect(parenrRect.xMin + parenrRect.width*element.rect.xMin/100, 
							parenrRect.yMin + parenrRect.height*element.rect.yMin/100 + (element.rect.height*parenrRect.height/100 - element.rect.height*parenrRect.height/100/aspectM)/2, 
							element.rect.width*parenrRect.width/100, 
							element.rect.height*parenrRect.height/100/aspectM);
		}
		
		Rect rect = new Rect(element.rect.xMin, 
						element.rect.yMin + (element.rect.height - element.rect.height/aspectM)/2, 
						element.rect.width, 
						element.rect.height/aspectM);
		return RelToAbs(rect);	
	}
	
	/// <summary>
	/// A disabled element is skipped together with all its children. Locked elements are drawn at
	/// 65% alpha.
	/// </summary>
	void DrawElement(CustomGUIElement element)
	{
		if(!element.isEnabled) return;
		
		if(element.isLocked) GUI.color = new Color(1,1,1,0.65f);
		else GUI.color = new Color(1,1,1,1);
		if(!element.isActive) GUI.enabled = false;
		
		// The element follows a world transform. Screen Y is flipped because GUI y grows downward,
		// and the result is written back into element.rect.
		if(element.animationController != null)
		{
			element.rect = new Rect(Camera.main.WorldToScreenPoint(element.animationController.position).x/Screen.width*100,
			100 - Camera.main.WorldToScreenPoint(element.animationController.position).y/Screen.height*100,
			element.rect.width, element.rect.height);
		}
						
		if(element.type == CustomGUIType.button)
		{
			// If the named style is not in the skin, the skin's default style for the type is
			// used.
			styleTmp = GUI.skin.FindStyle(element.styleName);
			if(styleTmp == null) styleTmp = GUI.skin.button;			
			if(GUI.Button(GetElementAbsRect(element), element.text, styleTmp))
			{
				if(element.OnMessage != string.Empty)
				{
					if(GUIEventHandlerObject != null)
						GUIEventHandlerObject.SendMessage(element.OnMessage, element, SendMessageOptions.DontRequireReceiver);
					else SendMessage(element.OnMessage, element, SendMessageOptions.DontRequireReceiver);							
				}
			}
			if(element.texture != null) DrawElementTexture(element);
		}
		
		if(element.type == CustomGUIType.label)
		{
			styleTmp = GUI.skin.FindStyle(element.styleName);
			if(styleTmp == null) styleTmp = GUI.skin.label;			
			GUI.Label(GetElementAbsRect(element), element.text, styleTmp);
			if(element.texture != null) DrawElementTexture(element);
		}
		
		if(element.type == CustomGUIType.toggle)
		{
			styleTmp = GUI.skin.FindStyle(element.styleName);
			if(styleTmp == null)
				styleTmp = GUI.skin.toggle;			
			// Group 0 is a free toggle that reports every change. In any other group the toggle
			// acts as a radio button: the message goes out only on a change from off to on, every
			// member of the group is cleared, and then this one is set.
			if(element.toggleGroup == 0)
			{					
				bool newState = GUI.Toggle(GetElementAbsRect(element), element.toggleState, element.text, styleTmp);		
				if(element.OnMessage != string.Empty && (element.toggleState != newState))
				{				
					if(GUIEventHandlerObject != null) GUIEventHandlerObject.SendMessage(element.OnMessage, element, SendMessageOptions.DontRequireReceiver);							
					else SendMessage(element.OnMessage, element, SendMessageOptions.DontRequireReceiver);							
				}
				element.toggleState = newState;
			}
			else
			{
				if(GUI.Toggle(GetElementAbsRect(element), element.toggleState, element.text, styleTmp))
				{
					if(element.OnMessage != string.Empty && (!element.toggleState))
					{
						if(GUIEventHandlerObject != null) GUIEventHandlerObject.SendMessage(element.OnMessage, element, SendMessageOptions.DontRequireReceiver);
						else SendMessage(element.OnMessage, element, SendMessageOptions.DontRequireReceiver);							
					}
					foreach(CustomGUIElement e in ToggleGroups[element.toggleGroup])
					{
						e.toggleState = false;
					}
					element.toggleState = true;
				}
			}
			if(element.texture != null) DrawElementTexture(element);
		}
		
		if((element.type == CustomGUIType.bgrTexture) && (element.texture != null))
		{
			Rect rect = GetElementAbsRect(element);
			float gameAspect = 1f*Screen.width/Screen.height;	
			float bgrAspect = 1f*element.textureRect.width/element.textureRect.height;
			
			// The background keeps its textureRect aspect. On a screen narrower than the texture
			// the width is stretched; otherwise the height is, and the top-left corner stays in
			// place.
			if(gameAspect < bgrAspect)
			{
				rect.width = rect.height*bgrAspect;
			}
			else
			{
				rect.height = rect.width/bgrAspect;				
			}
			GUI.DrawTexture(rect, element.texture);
		}
		
		// GUI.enabled is restored before the children are drawn, so an inactive parent does not
		// disable its children.
		GUI.enabled = true;
		foreach(CustomGUIElement child in element.chidren)
		{
			DrawElement(child);
		}
	}
	
	void OnGUI()
	{
		GUI.depth = guiDepth;
		// skinCopy exists only when skin was set before Awake.
		if(skin != null)GUI.skin = skinCopy;
		for(i = 0; i < Elements.Count; i++)
		{
			DrawElement(Elements[i]);			
		}
	}
	
	/// <summary>
	/// textureRect is a percentage of the element's rect, and its position marks the texture's
	/// centre. "small" fits the texture within the shorter side; "large" sizes it by the longer
	/// side. For a 100x50 area and a 64x64 texture, small gives 50x50 and large gives 100x100.
	/// </summary>
	void DrawElementTexture(CustomGUIElement element)
	{	
		if(!element.isActive) GUI.color = new Color(1,1,1,0.65f);
						
		Rect texRect = RelToAbs2(element.textureRect, GetElementAbsRect(element));				
				
		if(element.proportions == CustomGUITextureProp.small)
		{
			if(texRect.height > texRect.width) texRect.height = texRect.width*element.texture.height/element.texture.width;
			else texRect.width = texRect.height*element.texture.width/element.texture.height;
		}
		if(element.proportions == CustomGUITextureProp.large)
		{
			if(texRect.height < texRect.width) texRect.height = texRect.width*element.texture.height/element.texture.width;
			else texRect.width = texRect.height*element.texture.width/element.texture.height;			
		}
		
		texRect.x -= texRect.width/2;
		texRect.y -= texRect.height/2;
		
		if(element.isLocked) GUI.color = new Color(1, 1, 1, 0.5f);
		if(element.texMaterial != null)
		{
			// Graphics.DrawTexture runs only on Repaint, because OnGUI is also called for layout
			// and input events.
			if(Event.current.type.Equals(EventType.Repaint))
				Graphics.DrawTexture(texRect, element.texture, element.texMaterial);
		}
		else			
			GUI.DrawTexture(texRect, element.texture);
		GUI.color = Color.white;		
	}
	
	/// <summary>
	/// IDs come from the shared counter i in pre-order, so a root gets 0 and its first child gets
	/// 1. A repeated name overwrites the earlier entry. Materials are cloned so that changes to one
	/// element leave the shared asset alone.
	/// </summary>
	void CollectElements(CustomGUIElement element, CustomGUIElement parent = null)
	{
		element.ID = i;
		if(element.name != string.Empty)
			ElementsByName[element.name] = element;
		
		if(element.texMaterial != null) element.texMaterial = (Material)Instantiate(element.texMaterial);
		
		if(element.type == CustomGUIType.toggle)
		{
			if(!ToggleGroups.ContainsKey(element.toggleGroup)) ToggleGroups.Add(element.toggleGroup, new List<CustomGUIElement>());
			ToggleGroups[element.toggleGroup].Add(element);
		}
		
		element.parent = parent;		
		i++;
		if(element.chidren.Count != 0)
		{
			foreach(CustomGUIElement child in element.chidren) 
			{
				CollectElements(child, element);
			}
		}
	}
	
	private int  nw, nh, i;	
		
	void Awake()
	{		
		ElementsByName = new Dictionary<string, CustomGUIElement>();
		ToggleGroups = new Dictionary<int, List<CustomGUIElement>>();
		i = 0;
		for(int j = 0; j < Elements.Count; j++)
		{
			CollectElements(Elements[j], null);
		}
		lastID = Elements.Count;
		
		float  gameAspect = 1f*Screen.width/Screen.height;	
		float fixedAspect = 1.6f;
		// h is the screen height referred to the 1.6 layout, and styles are scaled against 450 px.
		// At 1600x900: 1.6/1.78 = 0.9, h = 1000, scale ≈ 2.22, and the default font of 16 becomes
		// 36.
		int h = Mathf.FloorToInt(Screen.height/(fixedAspect/gameAspect));
		if(skin != null)
		{			
			float scale = h/450f;
			// The skin is cloned so the asset is not changed. Only customStyles are scaled, and
			// their padding and margin are cut down to whole numbers.
			skinCopy = (GUISkin)Instantiate(skin);
			foreach(GUIStyle style in skinCopy.customStyles)
			{
				if (style.fontSize == 0) style.fontSize = Mathf.RoundToInt(16 * scale); else
					style.fontSize = Mathf.RoundToInt (style.fontSize * scale);
				Vector4 p = new Vector4(style.padding.left, style.padding.right, style.padding.top, style.padding.bottom);
				Vector4 m = new Vector4(style.margin.left, style.margin.right, style.margin.top, style.margin.bottom);
				p *= scale;
				m *= scale;
				style.padding = new RectOffset((int)p.x, (int)p.y, (int)p.z, (int)p.w);
				style.margin = new RectOffset((int)m.x, (int)m.y, (int)m.z, (int)m.w);
			}
		}
	}
	
	public CustomGUIElement GetGUIElementByName(string name)
	{
		// Returns null for an unknown name.
		if(ElementsByName.ContainsKey(name)) return ElementsByName[name];
		return null;
	}
}
