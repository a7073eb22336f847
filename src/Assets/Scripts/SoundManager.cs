/*
 * Holds the inspector-assigned clip lists and plays music and effects through two AudioSources,
 * exposed as a single static Instance that survives scene loads. BGM playback swaps the clip on
 * one source, while effects use PlayOneShot so several can overlap. Each play looks up its clip by
 * enum value and scales that entry's volume by the category and master volumes.
 */
using System.Collections.Generic;
using UnityEngine;

#region BGM/SEデータ
[System.Serializable]
public class BGMSoundData
{
    public enum BGM
    {
        Title,    //タイトル
        Town,     //街
        Quest,     //クエスト中
        bgmStopbgm
    }
    public BGM bgm;//BGM名
    public AudioClip audioClip;//BGMファイル
    [Range(0, 1)] public float volume = 1;//ボリューム設定
}
[System.Serializable]
public class SESoundData
{
    public enum SE
    {
        Attack,
        Damage,
        Recovery,
        Pi,
        Win,
        GameOver,
        EnemyDeath,
        LvUp,
        bom,
        end,
        zisin
    }
    public SE se;//SE名
    public AudioClip audioClip;//SEファイル
    [Range(0, 1)] public float volume = 1;//ボリューム設定
}
#endregion
public class SoundManager : MonoBehaviour
{
    #region 変数宣言
    [SerializeField] private AudioSource bgmAudioSource;    //BGM再生用オーディオソース
    [SerializeField] private AudioSource seAudioSource;     //SE再生用オーディオソース
    [SerializeField] private List<BGMSoundData> bgmSoundDatas; //BGMデータリスト
    [SerializeField] private List<SESoundData> seSoundDatas;   //SEデータリスト
    public float masterVolume = 1f; // Master volume
    public float bgmMasterVolume = 1f; // BGM master volume
    public float seMasterVolume = 1f; // SE master volume

    public static SoundManager Instance { get; private set; }
    #endregion

    private void Awake()
    {
        // The first instance claims Instance and persists; any later copy, such as one in a
        // reloaded scene, destroys itself so the first keeps playing.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// BGM再生
    /// </summary>
    /// <param name="bgm">BGM名</param>

    public void PlayBGM(BGMSoundData.BGM bgm)
    {

        // Find returns the first entry with a matching enum value, or null when none exists, so
        // every value played needs an entry in the list.
        BGMSoundData data = bgmSoundDatas.Find(item => item.bgm == bgm);

        bgmAudioSource.clip = data.audioClip;

        // Volumes multiply: a clip at 0.8 with BGM volume 0.5 and master 1 plays at 0.4.
        bgmAudioSource.volume = data.volume * bgmMasterVolume * masterVolume;

        bgmAudioSource.Play();
    }

    /// <summary>
    /// SE再生
    /// </summary>
    /// <param name="se">SE名</param>

    public void PlaySE(SESoundData.SE se)
    {
        // Same lookup as PlayBGM: each SE value played needs an entry in seSoundDatas.
        SESoundData data = seSoundDatas.Find(item => item.se == se);

        seAudioSource.volume = data.volume * seMasterVolume * masterVolume;

        seAudioSource.PlayOneShot(data.audioClip);
    }
}
