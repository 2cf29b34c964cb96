/*
 * Each time the object is enabled, it adds a random 0–360° turn about Z.
 */
using UnityEngine;

public class RandomZRotation : MonoBehaviour
{
    void OnEnable()
    {
        float randomRotation = Random.Range(0, 360f);
        transform.Rotate(Vector3.forward, randomRotation);
    }
}
