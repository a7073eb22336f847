// The game's start: does the Unity engine's part of loading the battle scene, runs its frames and takes typed button clicks.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives a text-mode session: Start registers and loads the scene, Main hands each input line to
/// Command, and Command and Run step the engine until it settles, printing the screen whenever its
/// rendering changes.
/// </summary>
public static class Program
{
    /// <summary>
    /// Seconds of simulated time per Engine.Step; Run repeats steps of this size, so waits, fades
    /// and delayed destroys advance in 0.1 s slices.
    /// </summary>
    const float frameTime = 0.1f;
    /// <summary>
    /// Last printed rendering; Run compares each frame's text against it, so frames that change
    /// nothing print nothing.
    /// </summary>
    static string screen = "";

    public static void Main()
    {
        Start();
        string line;
        // Stops at end of input or once a handler such as the Quit button sets
        // Application.hasQuit, so lines queued after Quit are never read.
        while (!Application.hasQuit && (line = Console.ReadLine()) != null)
        {
            Command(line);
        }
    }

    public static void Start()
    {
        // The builder must be registered before LoadScene, because the pending load is applied
        // inside Engine.Step, which looks the builder up by this name.
        Engine.AddScene("Battle", BuildScene);
        SceneManager.LoadScene("Battle");
        // LoadScene only marks the scene pending; the first step of Run clears all objects that
        // are not kept and calls BuildScene.
        Run();
    }

    public static void Command(string line)
    {
        string name = line.Trim();
        // The first match wins; matching ignores case and skips disabled or hidden buttons, so a
        // name that belongs only to a hidden button falls through to the R check or the help text.
        var button = Engine.Objects.Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null && b.interactable
            && b.gameObject.activeInHierarchy && string.Equals(b.gameObject.name, name, StringComparison.OrdinalIgnoreCase));
        if (button != null)
        {
            button.onClick.Invoke();
        }
        else if (name.Equals("R", StringComparison.OrdinalIgnoreCase))
        {
            // R is a key, not a button; the press is seen only during the next Step, which clears
            // Input.pressed at its end.
            Engine.Press(KeyCode.R);
        }
        else
        {
            Console.WriteLine("Type a shown button's name (Attack1, Attack2, Attack3, Recovery, Next, Retry, Reset, Yes, No, Quit) or R to retry.");
            // Unknown input returns before Run, so no time passes.
            return;
        }
        Run();
    }

    static void Run()
    {
        // At least one step always runs; the loop ends once there is no coroutine, Invoke, delayed
        // destroy, scene load or unstarted behaviour left.
        do
        {
            Engine.Step(frameTime);
            // One line per active object in creation order, indented by Line according to its
            // depth.
            string now = string.Join("\n", Engine.Objects.Where(o => o.activeInHierarchy).Select(Line));
            // Frames in which some active behaviour has not yet run Start are never printed, so a
            // half-initialised scene is not shown.
            if (now != screen && !Engine.Starting)
            {
                screen = now;
                Console.WriteLine($"--- {Time.time:0.0} s\n{screen}");
            }
        }
        while (Engine.Busy);
    }

    /// <summary>
    /// Example: a Label under Recovery with text 全回復\nあと3回 becomes "  Label 全回復 あと3回"; a line break
    /// in the text is replaced by a space.
    /// </summary>
    static string Line(GameObject obj)
    {
        string line = obj.name;
        for (var parent = obj.transform.parent; parent != null; parent = parent.parent)
        {
            line = "  " + line;
        }
        var text = obj.GetComponent<Text>();
        if (text != null)
        {
            line += " " + text.text.Replace("\n", " ");
        }
        // Objects without a Button give null, which is not equal to false, so only buttons that
        // exist and are not interactable get the marker.
        if (obj.GetComponent<Button>()?.interactable == false)
        {
            line += " (disabled)";
        }
        return line;
    }

    static void BuildScene()
    {
        var sound = new GameObject("SoundManager");
        // Set writes private fields by reflection; each BGM and SE enum value gets one entry whose
        // clip is named after that value, which is the name that appears in the printed play
        // lines.
        Set(sound.AddComponent<SoundManager>(),
            "bgmAudioSource", sound.AddComponent<AudioSource>(),
            "seAudioSource", sound.AddComponent<AudioSource>(),
            "bgmSoundDatas", Enum.GetValues<BGMSoundData.BGM>().Select(bgm => new BGMSoundData { bgm = bgm, audioClip = new AudioClip { name = bgm.ToString() } }).ToList(),
            "seSoundDatas", Enum.GetValues<SESoundData.SE>().Select(se => new SESoundData { se = se, audioClip = new AudioClip { name = se.ToString() } }).ToList());

        var player = new GameObject("Player");
        player.transform.position = new Vector3(-200f, 0f, 0f);
        player.AddComponent<Image>();
        player.AddComponent<Shake>();
        var playerHealth = AddText("PlayerHP", "");
        var playerDamage = AddText("PlayerDamage", "");
        var playerRange = AddText("PlayerRange", "");

        var enemies = new GameObject[3];
        var enemyHealths = new Text[3];
        var enemyDamages = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            enemies[i] = new GameObject($"Enemy{i + 1}");
            enemies[i].AddComponent<Image>();
            enemies[i].AddComponent<FadeOutImage>();
            enemies[i].AddComponent<Shake>();
            enemyHealths[i] = AddText($"Enemy{i + 1}HP", "", enemies[i]);
            enemyDamages[i] = AddText($"Enemy{i + 1}Damage", "", enemies[i]);
            // Damage labels start hidden and only show once text is given to them.
            enemyDamages[i].gameObject.SetActive(false);
            // Only Enemy1 starts active; Enemy2 and Enemy3 are built now but stay inactive.
            enemies[i].SetActive(i == 0);
        }
        var enemyRange = AddText("EnemyRange", "");

        var stage = AddText("Stage", "");
        var gameOver = AddText("GameOver", "ゲームオーバー");
        var win = AddText("Win", "勝利！");
        var allClear = AddText("AllClear", "オールクリア！");
        var upArrow = new GameObject("UpArrow");
        var particle = new GameObject("PlayerParticle");
        particle.AddComponent<ParticleSystem>();
        particle.SetActive(false);

        var next = AddButton("Next", "次のステージへ", null);
        var nextStage = next.gameObject.AddComponent<NextStageButton>();
        var game = new GameObject("GameController").AddComponent<GameController>();
        Set(nextStage, "gameController", game);
        // Listeners are bound to methods of this GameController instance, so the controller has to
        // exist before these buttons are made.
        var attacks = new[] { AddButton("Attack1", "", game.AttackButton1Click), AddButton("Attack2", "", game.AttackButton2Click), AddButton("Attack3", "", game.AttackButton3Click) };
        var recovery = AddButton("Recovery", "", game.Recovery);
        var retry = AddButton("Retry", "リトライ", game.RetryGame);
        AddButton("Reset", "リセット", game.OnResetButtonClicked);
        AddButton("Quit", "終了", game.QuitGame);
        var panel = new GameObject("ResetStop");
        var confirm = AddText("Confirm", "", panel);
        AddButton("Yes", "はい", game.OnYesButtonClicked, panel);
        AddButton("No", "いいえ", game.OnNoButtonClicked, panel);

        // Each name must match a private instance field of GameController; Set throws if a field
        // is missing or if a value's type doesn't fit that field.
        Set(game, "player", player, "enemies", enemies, "playerParticlePrefab", particle, "minDamage", 1, "resetstop", panel,
            "retryButton", retry, "attackButtons", attacks, "recoveryButton", recovery, "playerHealthText", playerHealth,
            "enemyHealthTexts", enemyHealths, "enemydamageTexts", enemyDamages, "playerdamageText", playerDamage,
            "playerRandomText", playerRange, "enemyRandomText", enemyRange, "gameOverText", gameOver, "winText", win,
            "confirmText", confirm, "recoveryCountText", recovery.GetComponentInChildren<Text>(), "currentStageText", stage,
            "allclearText", allClear, "nextStageButton", next.gameObject, "upArrow", upArrow);
    }

    static GameObject AddObject(string name, GameObject parent)
    {
        var obj = new GameObject(name);
        // A null parent leaves the object at the root.
        obj.transform.parent = parent?.transform;
        return obj;
    }

    static Text AddText(string name, string text, GameObject parent = null)
    {
        var label = AddObject(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Button AddButton(string name, string label, UnityAction click, GameObject parent = null)
    {
        var button = AddObject(name, parent).AddComponent<Button>();
        button.onClick.AddListener(click);
        // The caption is a child named Label, which is later reached through
        // GetComponentInChildren<Text>.
        AddText("Label", label, button.gameObject);
        return button;
    }

    static void Set(object target, params object[] fields)
    {
        // Arguments come in name and value pairs; an odd count throws when the missing value is
        // read.
        for (int i = 0; i < fields.Length; i += 2)
        {
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
        }
    }
}
