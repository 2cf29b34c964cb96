/// <summary>
/// Identifies the pressed control: none, pause, three special weapons, or field.
/// </summary>
public enum ButtonPressed {
	none = 0,
	pause = 1,
	swExplosion = 2,
	swFreeze = 3,
	swGas = 4,
	field = 5
}
