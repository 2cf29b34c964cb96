/// <summary>
/// Three choices numbered 0 to 2: none, small and large.
/// </summary>
public enum CustomGUITextureProp
{
    none = 0,
    small,
    large,
}
