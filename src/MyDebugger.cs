/*
 * Draws a titled debug box sized for a number of labels. Each InfoWindowBegin must be paired with
 * a later InfoWindowEnd in the same OnGUI pass.
 */
using UnityEngine;

public class MyDebugger
{
	private static int lableHeight = 17;
	
	private static RectOffset margin;
	private static RectOffset padding;
	
	public static void InfoWindowBegin(int numOfLAbles, Rect rect, string title){
		// Example: 3 labels give 17*4 = 68 pixels, one extra row for the title.
		rect.height = lableHeight * (numOfLAbles + 1);
        margin = GUI.skin.label.margin;
		padding = GUI.skin.label.padding;
        GUI.Box(rect, title);

        GUILayout.BeginArea(rect);
        GUILayout.BeginVertical();
 		GUILayout.Label(string.Empty);
 
        // The skin values were saved above; InfoWindowEnd restores them.
        GUI.skin.label.margin = new RectOffset(0, 0, 0, 0);
        GUI.skin.label.padding = new RectOffset(4, 0, 1, 0);
	}
	
	public static void InfoWindowEnd(){
        GUILayout.EndVertical();
        GUILayout.EndArea();
		
		GUI.skin.label.margin = margin;
        GUI.skin.label.padding = padding;
	}
}
