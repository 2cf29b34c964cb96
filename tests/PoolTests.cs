/*
 * Checks ObjectPool's reuse and growth, DestroyObjectCommand's return to the pool, and
 * PoolableObject's colour restore. Pooled counts Awake calls and enables in static fields, which
 * the first test zeroes because they outlive each test.
 */
using UnityEngine;
using Xunit;

public class Pooled : MonoBehaviour
{
	public static int made, live;
	void Awake() { made++; }
	void OnEnable() { live++; }
	void OnDisable() { live--; }
}

public class PoolTests : EngineTest
{
	/// <summary>
	/// Position that returned objects are expected to be moved to.
	/// </summary>
	static readonly Vector3 parked = new Vector3(150, 0, 0);

	[Fact]
	public void PoolReusesInactiveObjectsGrowsAndParksReturnedOnes()
	{
		Pooled.made = Pooled.live = 0;
		new GameObject("pool").AddComponent<ObjectPool>();
		var ball = Host.NewPrefab("Ball");
		ball.AddComponent<Pooled>();
		// Setting a capacity of 2 creates two inactive copies up front, so made is 2 and live is
		// 0.
		ObjectPool.SetObjectCapacity(ball, 2);
		Assert.Equal((2, 0), (Pooled.made, Pooled.live));
		var a = ObjectPool.InstantiateObjectInPool(ball, new Vector3(1, 2, 0), Quaternion.identity);
		var b = ObjectPool.InstantiateObjectInPool(ball, Vector3.zero, Quaternion.identity);
		Assert.NotSame(a, b);
		Assert.Equal((2, 2), (Pooled.made, Pooled.live));
		Assert.Equal(("Ball", new Vector3(1, 2, 0)), (a.name, a.transform.position));
		// A third request, with both copies in use, grows the pool to three.
		ObjectPool.InstantiateObjectInPool(ball, Vector3.zero, Quaternion.identity);
		Assert.Equal((3, 3), (Pooled.made, Pooled.live));
		// A returned object is disabled and parked. The next request hands it out again, moved to
		// the new position.
		ObjectPool.DestroyObjectInPool(b);
		Assert.Equal((false, parked), (b.activeSelf, b.transform.position));
		Assert.Same(b, ObjectPool.InstantiateObjectInPool(ball, Vector3.one, Quaternion.identity));
		Assert.Equal((3, Vector3.one), (Pooled.made, b.transform.position));
		// Lowering the capacity keeps the existing copies, while raising it to 5 adds two inactive
		// ones.
		ObjectPool.SetObjectCapacity(ball, 2);
		Assert.Equal(3, Pooled.made);
		ObjectPool.SetObjectCapacity(ball, 5);
		Assert.Equal((5, 3), (Pooled.made, Pooled.live));
	}

	[Fact]
	public void DestroyCommandReturnsTheParentOrItselfToThePool()
	{
		new GameObject("pool").AddComponent<ObjectPool>();
		var fx = new GameObject("fx");
		var anim = new GameObject("anim");
		anim.transform.parent = fx.transform;
		var cmd = anim.AddComponent<DestroyObjectCommand>();
		// By default the command returns the parent. With destroyParent false it returns itself,
		// and an object with no parent also returns itself.
		anim.SendMessage("DestroyCommand");
		Assert.Equal((false, true, parked), (fx.activeSelf, anim.activeSelf, fx.transform.position));
		fx.SetActive(true);
		cmd.destroyParent = false;
		anim.SendMessage("DestroyCommand");
		Assert.Equal((true, false), (fx.activeSelf, anim.activeSelf));
		var lone = new GameObject("lone");
		lone.AddComponent<DestroyObjectCommand>();
		lone.SendMessage("DestroyCommand");
		Assert.False(lone.activeSelf);
	}

	[Fact]
	public void PoolableObjectRestoresSpriteColoursOnDisable()
	{
		var fx = new GameObject("fx");
		var sprite = new GameObject("s").AddComponent<SpriteRenderer>();
		sprite.transform.parent = fx.transform;
		sprite.color = new Color(1, 0, 0, 0.5f);
		// The component records the sprite colour when it is added, so changing the colour
		// afterwards and then disabling brings the recorded colour back.
		fx.AddComponent<PoolableObject>();
		sprite.color = Color.clear;
		fx.SetActive(false);
		Assert.Equal(new Color(1, 0, 0, 0.5f), sprite.color);
	}
}
