/// <summary>
/// The three special weapons, explosion, freeze and gas, stored as int 0 to 2.
/// </summary>
public enum SpecWeaponType: int
{
    Explosion = 0,
    Freeze = 1,
    Gas = 2
}
