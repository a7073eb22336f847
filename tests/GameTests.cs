// The game's jobs through the scene that the start builds, clicked and stepped as the start does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts through Program.Start, which reloads the Battle scene and clears all objects
/// that are not kept; engine time, kept objects and the PlayerPrefs file persist between tests,
/// which is why parallel runs are disabled.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Gives the first object with that name, or null once it is destroyed; Shown counts a missing
    /// object as hidden.
    /// </summary>
    static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.name == name);
    static bool Shown(string name) => Find(name)?.activeInHierarchy == true;
    static string Text(string name) => Find(name).GetComponent<Text>().text;
    static string Label(string button) => Find(button).transform.GetComponentInChildren<Text>().text;
    /// <summary>
    /// The power is the number on the caption's second line, so a two-line caption with 7 on its
    /// second line gives 7.
    /// </summary>
    static int Power(int button) => int.Parse(Label($"Attack{button}").Split('\n')[1]);
    /// <summary>
    /// Skips the four-character "HP: " prefix, so "HP: 93" gives 93.
    /// </summary>
    static int Hp() => int.Parse(Text("PlayerHP").Substring(4));
    static object Field(object target, string name) => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    static AudioSource Sound(string source) => (AudioSource)Field(SoundManager.Instance, source);

    /// <summary>
    /// Null deletes the saved maximum, so the game falls back to its first-run range, which the
    /// first test sees as 1～10; any other value is saved before the scene loads.
    /// </summary>
    static void Start(int? maxDamage)
    {
        if (maxDamage == null)
        {
            PlayerPrefs.DeleteKey("MaxDamage");
        }
        else
        {
            PlayerPrefs.SetInt("MaxDamage", maxDamage.Value);
        }
        Program.Start();
    }

    static void Fight(Func<bool> stop = null)
    {
        // Stops after 100 turns, once Next or Retry is shown, or when stop returns true.
        for (int turn = 0; turn < 100 && !Shown("Next") && !Shown("Retry") && stop?.Invoke() != true; turn++)
        {
            // Heals at 9 HP or less while the Recovery caption doesn't end in 0回; otherwise it
            // attacks with the strongest button, and on a tie the lowest-numbered one wins because
            // OrderByDescending keeps the input order.
            bool recover = Hp() <= 9 && !Label("Recovery").EndsWith("0回");
            Program.Command(recover ? "Recovery" : $"Attack{new[] { 1, 2, 3 }.OrderByDescending(Power).First()}");
        }
    }

    [Fact]
    public void StartShowsStageOneWithTheFirstMaximum()
    {
        Start(null);
        Assert.Equal("ステージ：1", Text("Stage"));
        Assert.Equal("HP: 100", Text("PlayerHP"));
        Assert.Equal("HP: 30", Text("Enemy1HP"));
        Assert.All(new[] { 1, 2, 3 }, button => Assert.InRange(Power(button), 1, 9));
        Assert.Equal("攻撃力\n1～10", Text("PlayerRange"));
        Assert.Equal("攻撃力\n1～10", Text("EnemyRange"));
        Assert.Equal("全回復\nあと3回", Label("Recovery"));
        Assert.Equal("Quest", Sound("bgmAudioSource").clip.name);
        Assert.False(Shown("Enemy2") || Shown("Next") || Shown("Retry") || Shown("ResetStop") || Shown("PlayerDamage"));
    }

    [Fact]
    public void AttackHurtsTheEnemyThenTheEnemyHitsBack()
    {
        Start(10);
        int power = Power(2);
        Program.Command("Attack2");
        Assert.Equal($"HP: {30 - power}", Text("Enemy1HP"));
        Assert.Equal($"-{power}", Text("Enemy1Damage"));
        // The test expects the counter-attack to take between 1 and 9 HP from 100.
        Assert.InRange(Hp(), 91, 99);
        Assert.Equal($"-{100 - Hp()}", Text("PlayerDamage"));
        // Damage labels keep their last text but are hidden again once the turn settles.
        Assert.False(Shown("Enemy1Damage") || Shown("PlayerDamage"));
        Assert.True(Shown("Attack1") && Shown("Recovery"));
        Assert.All(new[] { 1, 2, 3 }, button => Assert.InRange(Power(button), 1, 9));
    }

    [Fact]
    public void RecoveryHealsUntilNoneIsLeft()
    {
        Start(10);
        // Each pass takes damage and then heals, so the caption counts down 2, 1, 0.
        for (int left = 2; left >= 0; left--)
        {
            Program.Command("Attack1");
            Program.Command("Recovery");
            Assert.Equal($"全回復\nあと{left}回", Label("Recovery"));
            Assert.Equal($"-{100 - Hp()}", Text("PlayerDamage"));
        }
        // With no recoveries left, Recovery changes neither HP nor the caption, and the attack
        // buttons stay shown.
        int hp = Hp();
        Program.Command("Recovery");
        Assert.Equal(hp, Hp());
        Assert.Equal("全回復\nあと0回", Label("Recovery"));
        Assert.True(Shown("Attack1"));
    }

    [Fact]
    public void WinningAStageRaisesAndSavesTheMaximum()
    {
        Start(1);
        var enemy = Find("Enemy1").transform;
        var place = enemy.localPosition;
        Fight(() => Text("Enemy1HP") == "HP: 1");
        // Clicks without Program.Run, so the following loops step the engine by hand.
        Find("Attack1").GetComponent<Button>().onClick.Invoke();
        // The first loop stops when Next appears, to check that the shake left the enemy where it
        // started; the second loop runs whatever is still pending.
        while (Engine.Busy && !Shown("Next"))
        {
            Engine.Step(0.1f);
        }
        Assert.Equal(place, enemy.localPosition);
        while (Engine.Busy)
        {
            Engine.Step(0.1f);
        }
        Assert.True(Shown("Win") && Shown("Next"));
        Assert.False(Shown("UpArrow"));
        Assert.Null(Find("Enemy1"));
        // A saved maximum of 1 becomes 2 after the win, and the player's range shows the new
        // value.
        Assert.Equal(2, PlayerPrefs.GetInt("MaxDamage"));
        Assert.Equal("攻撃力\n1～2", Text("PlayerRange"));
    }

    [Fact]
    public void MaximumIsSavedOnlyWhenHigher()
    {
        Start(1);
        // The saved value is raised above anything a single win would set, so the test checks that
        // a win never lowers it.
        PlayerPrefs.SetInt("MaxDamage", 50);
        Fight();
        Assert.Equal(50, PlayerPrefs.GetInt("MaxDamage"));
    }

    [Fact]
    public void NextStageBringsTheNextEnemy()
    {
        Start(1);
        Fight();
        Program.Command("Next");
        Assert.Equal("ステージ 2", Text("Stage"));
        Assert.Equal("HP: 100", Text("Enemy2HP"));
        Assert.Equal("攻撃力\n11～20", Text("EnemyRange"));
        Assert.True(Shown("Enemy2") && Shown("Attack1") && Shown("Recovery"));
        Assert.False(Shown("Next") || Shown("Win"));
    }

    [Fact]
    public void GameOverLeavesParticlesAndRetryRestarts()
    {
        Start(1);
        Fight();
        Program.Command("Next");
        Fight();
        // On the stage-2 loss the Player is destroyed and a particle clone appears near the
        // Player's x of -200.
        Assert.Null(Find("Player"));
        Assert.True(Shown("GameOver") && Shown("Retry") && Shown("PlayerParticle(Clone)"));
        Assert.InRange(Find("PlayerParticle(Clone)").transform.position.x, -210f, -190f);
        Program.Command("Retry");
        Assert.True(Shown("Player") && Shown("Enemy1"));
        Assert.Equal("ステージ：1", Text("Stage"));
        Assert.Equal("攻撃力\n1～2", Text("PlayerRange"));
    }

    [Fact]
    public void ClearingStageThreeEndsWithAllClearAndRetry()
    {
        // A huge maximum is meant to let the player win all three stages.
        Start(1000000000);
        Fight();
        Program.Command("Next");
        Fight();
        Program.Command("Next");
        Assert.Equal("HP: 200", Text("Enemy3HP"));
        Assert.Equal("攻撃力\n21～30", Text("EnemyRange"));
        Fight();
        Assert.Null(Find("Enemy3"));
        // After the final clear, the BGM source holds the clip named after the stop entry.
        Assert.Equal("bgmStopbgm", Sound("bgmAudioSource").clip.name);
        Assert.True(Shown("AllClear") && Shown("Retry"));
    }

    [Fact]
    public void RKeyRestartsWithTheSavedMaximumAndOneSoundManager()
    {
        Start(1);
        var sound = SoundManager.Instance;
        Fight();
        Program.Command("R");
        Assert.Equal("ステージ：1", Text("Stage"));
        Assert.Equal("HP: 30", Text("Enemy1HP"));
        Assert.Equal("攻撃力\n1～2", Text("PlayerRange"));
        // The kept SoundManager survives the reload, and no second copy is built.
        Assert.Same(sound, SoundManager.Instance);
        Assert.Single(Engine.Objects, o => o.name == "SoundManager");
    }

    [Fact]
    public void ResetAsksThenSetsTheMaximumBackToTen()
    {
        Start(1000);
        Program.Command("Reset");
        Assert.True(Shown("ResetStop"));
        Assert.StartsWith("※注意", Text("Confirm"));
        // Answering No hides the panel and keeps the saved maximum.
        Program.Command("No");
        Assert.False(Shown("ResetStop"));
        Assert.Equal(1000, PlayerPrefs.GetInt("MaxDamage"));
        Program.Command("Reset");
        Program.Command("Yes");
        Assert.False(Shown("ResetStop"));
        Assert.Equal("攻撃力を\n初期化しました。", Text("Confirm"));
        Assert.Equal(10, PlayerPrefs.GetInt("MaxDamage"));
        Assert.Equal("攻撃力\n1～10", Text("PlayerRange"));
        Assert.All(new[] { 1, 2, 3 }, button => Assert.InRange(Power(button), 1, 9));
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        // Quit is read first, so Main stops before it reads Attack1 and Enemy1 keeps 30 HP.
        Console.SetIn(new StringReader("Quit\nAttack1\n"));
        Program.Main();
        Assert.True(Application.hasQuit);
        Assert.Equal("HP: 30", Text("Enemy1HP"));
    }

    [Fact]
    public void VolumeIsTheEntrysTimesItsMasterTimesTheMaster()
    {
        Start(10);
        var sound = SoundManager.Instance;
        ((List<BGMSoundData>)Field(sound, "bgmSoundDatas")).Find(data => data.bgm == BGMSoundData.BGM.Town).volume = 0.5f;
        ((List<SESoundData>)Field(sound, "seSoundDatas")).Find(data => data.se == SESoundData.SE.EnemyDeath).volume = 0.5f;
        sound.masterVolume = 0.5f;
        sound.bgmMasterVolume = 0.4f;
        sound.seMasterVolume = 0.2f;
        sound.PlayBGM(BGMSoundData.BGM.Town);
        sound.PlaySE(SESoundData.SE.EnemyDeath);
        // Masters go back to 1 so later tests are unaffected; the sources keep the volumes set at
        // play time, as the asserts below show.
        sound.masterVolume = sound.bgmMasterVolume = sound.seMasterVolume = 1f;
        // Worked out: 0.5 entry × 0.4 BGM master × 0.5 master = 0.1, and 0.5 × 0.2 × 0.5 = 0.05
        // for the sound effect.
        Assert.Equal(0.1f, Sound("bgmAudioSource").volume, 5);
        Assert.Equal(0.05f, Sound("seAudioSource").volume, 5);
    }

    [Fact]
    public void DestroyObjectShakesFadesAndGoesASecondLater()
    {
        // Needs no scene; the rock sits in Engine.Objects, and a step removes it once its delayed
        // destroy is due.
        var rock = new GameObject("Rock");
        rock.transform.position = new Vector3(5f, 5f, 0f);
        var sprite = rock.AddComponent<SpriteRenderer>();
        rock.AddComponent<DestroyObject>().Destroy();
        bool moved = false;
        float lastShown = 0f;
        while (Engine.Objects.Contains(rock))
        {
            Engine.Step(0.1f);
            moved |= rock.transform.position.x != 5f;
            lastShown = sprite.color.a > 0f ? Time.time : lastShown;
        }
        Assert.True(moved);
        // The shake must end back at (5, 5), the alpha must reach zero, and removal must come 1 to
        // 1.3 s after the sprite was last visible.
        Assert.Equal(new[] { 5f, 5f }, new[] { rock.transform.position.x, rock.transform.position.y });
        Assert.True(sprite.color.a <= 0f);
        Assert.InRange(Time.time - lastShown, 1f, 1.3f);
    }
}
