/*
 * Plays a removal effect on demand: Destroy starts a coroutine that jitters the object around its
 * world position for shakeDuration seconds, puts it back, fades its SpriteRenderer's alpha to
 * zero, then destroys the GameObject one second later.
 */
using System.Collections;
using UnityEngine;

public class DestroyObject : MonoBehaviour
{
    public float shakeDuration = 1f; // 振動する時間
    public float shakeMagnitude = 10f; // 振動の大きさ
    public float fadeOutDuration = 1f; // フェードアウトの時間

    public void Destroy()
    {
        StartCoroutine(ShakeAndFadeOut());
    }

    private IEnumerator ShakeAndFadeOut()
    {
        float elapsedTime = 0f;
        Vector3 originalPos = transform.position;

        // 振動
        while (elapsedTime < shakeDuration)
        {
            // Each frame picks a fresh offset of up to shakeMagnitude on x and y around the saved
            // position, so the jitter never drifts.
            float x = originalPos.x + Random.Range(-1f, 1f) * shakeMagnitude;
            float y = originalPos.y + Random.Range(-1f, 1f) * shakeMagnitude;
            transform.position = new Vector3(x, y, originalPos.z);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // フェードアウト
        transform.position = originalPos;
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>(); // オブジェクトのSpriteRendererを取得
        if (spriteRenderer != null)
        {
            Color color = spriteRenderer.color;
            // Alpha drops by deltaTime / fadeOutDuration each frame, so with the default 1 second
            // the fade takes about one second; without a SpriteRenderer the fade is skipped and
            // destruction follows the shake directly.
            while (color.a > 0)
            {
                color.a -= Time.deltaTime / fadeOutDuration;
                spriteRenderer.color = color;
                yield return null;
            }
        }

        Destroy(gameObject, 1f); // 振動とフェードアウトが終了したら、1秒後にゲームオブジェクトを削除
    }
}
