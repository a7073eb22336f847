/*
 * Jitters the object's local position randomly for shakeDuration seconds, then snaps it back. Each
 * DoShake starts its own coroutine, and shakeCount counts those running so only the first records
 * the rest position.
 */
using System.Collections;
using UnityEngine;

public class Shake : MonoBehaviour
{
    public float shakeDuration = 0.3f;
    public float shakeMagnitude = 10f;
    public float fadeOutDuration = 0.5f;
    public float shakeDurationShort = 0.2f; 
    public float shakeDurationLong = 1f;
    private Vector3 originalPos;
    private int shakeCount; // 実行中の振動の数

    public void DoShake()
    {
        StartCoroutine(ShakeCoroutine());
    }

    private IEnumerator ShakeCoroutine()
    {
        // Overlapping shakes reuse the rest position taken by the first, so a second call started
        // mid-shake does not capture an offset position.
        if (shakeCount++ == 0)
        {
            originalPos = transform.localPosition;
        }

        float elapsed = 0.0f;
        while (elapsed < shakeDuration)
        {
            float xOffset = Random.Range(-1f, 1f) * shakeMagnitude;
            float yOffset = Random.Range(-1f, 1f) * shakeMagnitude;
            transform.localPosition = new Vector3(originalPos.x + xOffset, originalPos.y + yOffset, originalPos.z);

            elapsed += Time.deltaTime;

            yield return null;
        }

        shakeCount--;
        transform.localPosition = originalPos;
    }
}
