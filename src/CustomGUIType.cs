/// <summary>
/// Element kinds numbered 0 to 3: button, toggle, label and bgrTexture.
/// </summary>
public enum CustomGUIType {
    button = 0,
    toggle = 1,
    label = 2,
    bgrTexture = 3
}
