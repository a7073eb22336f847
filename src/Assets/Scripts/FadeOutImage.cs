/*
 * Fades the Image on this object from full alpha to zero over fadeOutDuration seconds after
 * waiting fadeOutDelay, keeping its RGB.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FadeOutImage : MonoBehaviour
{
    public float fadeOutDelay = 0f;
     public float fadeOutDuration = 1f; // フェードアウトにかかる時間
    private Image image; // Imageコンポーネントへの参照

    public void FadeOut()
    {
        StartCoroutine(DoFadeOut());
    }

    private IEnumerator DoFadeOut()
    {
        Image image = GetComponent<Image>(); // ゲームオブジェクトにアタッチされているImageコンポーネントを取得
        // Starts from 1 regardless of the image's current alpha; with fadeOutDuration set to 3, as
        // GameController does for the last enemy, each frame removes deltaTime / 3.
        float alpha = 1f;

        yield return new WaitForSeconds(fadeOutDelay); // フェードアウト開始前に指定された時間だけ待つ

        while (alpha > 0f)
        {
            alpha -= Time.deltaTime / fadeOutDuration;
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
            yield return null;
        }
    }
}
