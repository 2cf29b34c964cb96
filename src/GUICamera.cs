/*
 * On startup, sizes the orthographic view to the screen height and scales the root object for
 * narrow screens.
 */
using UnityEngine;

public class GUICamera : MonoBehaviour
{
    private void Awake()
    {
        float orthoInitSize = (Screen.height * 1.0f) / 200;
        camera.orthographicSize = orthoInitSize;

        float ratio = (1f * Screen.width) / (1f * Screen.height);
        float scaleFactor = Mathf.Max(1f, 1.5f / ratio);
        int height = Mathf.FloorToInt(Screen.height / scaleFactor);
        // Example: at 1024x768, 1.5/1.333 gives 1.125 and height 682, so the scale shrinks by
        // (768-682)/768, about 11%; at ratio 1.5 or wider it stays unchanged.
        scaleFactor = (Screen.height - height) * 1.0f / (1f * Screen.height);
        transform.root.camera.gameObject.transform.localScale = new Vector3(orthoInitSize / 3.5f, orthoInitSize / 3.5f, orthoInitSize / 3.5f) * (1 - scaleFactor);
    }
}
