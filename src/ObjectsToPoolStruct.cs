using UnityEngine;

/// <summary>
/// All prefabs that we need to pull in scene.
/// </summary>
[System.Serializable]
public struct ObjectsToPoolStruct
{
    /// <summary>
    /// Each field is set in the inspector; an unset one stays null.
    /// </summary>
    public GameObject Sparkles;
    public GameObject ShootingBall_1;
    public GameObject ShootingBall_2;
    public GameObject BugExplosion;
    public GameObject BugExplosionFreeze;
    public GameObject KamikadzeExplosion;
    public GameObject Bullet;

    public GameObject FatalShot;
}
