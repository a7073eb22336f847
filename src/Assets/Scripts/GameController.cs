/*
 * Runs a three-stage turn-based battle: the player picks one of three attack buttons or a limited
 * full heal, the current enemy answers one second later, and the buttons return for the next turn.
 * Per-stage enemy stats live in parallel arrays indexed by currentStage - 1, so every stage lookup
 * uses that same index. Turns are chained through Invoke by method name: PlayerAttack or Recovery
 * lead to EnemyAttack, then to PlayerCanAttack or GameOver; a stage win runs Win, AddMaxDamage and
 * NextStage, and clearing stage 3 runs saigoni1, saigoni2 and saigoni3. The player's top attack is
 * kept across sessions in PlayerPrefs under "MaxDamage".
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class GameController : MonoBehaviour
{
    [SerializeField] private GameObject player;
    [SerializeField] private GameObject[] enemies;
    [SerializeField] private GameObject[] enemyParticlePrefabs;
    [SerializeField] private GameObject playerParticlePrefab;
    /// <summary>
    /// Enemy health per stage, indexed by currentStage - 1; PlayerAttack subtracts from these in
    /// place, so only a scene reload restores them.
    /// </summary>
    private int[] enemyHealths = { 30,100,200 };
    [SerializeField] private int minDamage;
    [SerializeField] private int maxDamage;
    [SerializeField] private int playerHealth;
    /// <summary>
    /// Per-stage lower and upper bounds for the enemy's attack roll; integer Random.Range excludes
    /// the upper bound, so stage 1 hits for 1 to 9.
    /// </summary>
    private int[] enemyMinDamages = { 1,11,21 };
    private int[] enemyMaxDamages = { 10,20,30 };
    [SerializeField] GameObject resetstop;
    [SerializeField] private Button retryButton;
    [SerializeField] private GameObject NextStageButton;
    /// <summary>
    /// Three attack values, one per attack button; PlayerCanAttack replaces the whole array each
    /// turn.
    /// </summary>
    private int[] attackPowers;
    private int[] enemyDamages;
    [SerializeField] private Button[] attackButtons;
    [SerializeField] private Button recoveryButton;
    [SerializeField] private Text playerHealthText;
    [SerializeField] private Text[] enemyHealthTexts;
    [SerializeField] private Text[] enemydamageTexts;
    [SerializeField] private Text playerdamageText;
    [SerializeField] private Text playerRandomText;
    [SerializeField] private Text enemyRandomText;
    [SerializeField] private Text gameOverText;
    [SerializeField] private Text winText;
    [SerializeField] private Text confirmText;
    [SerializeField] private Text recoveryCountText;
    [SerializeField] private Text currentStageText;
    [SerializeField] private Text allclearText;
    /// <summary>
    /// Full heals left; Recovery decrements it and does nothing once it reaches 0.
    /// </summary>
    private int recoveryCount = 3;
    private int damage;
    private int currentStage = 1;
    [SerializeField] private GameObject nextStageButton;
    [SerializeField] private GameObject upArrow;
    private int enemyIndex;
    private int i;

    private void Start()
    {
        // maxDamageを最後のプレイ時点の攻撃力、それ以前のプレイがなければ10に設定
        if (PlayerPrefs.HasKey("MaxDamage"))
        {
            maxDamage = PlayerPrefs.GetInt("MaxDamage");
        }
        else
        {
            // With no saved value the range tops out at 10; PlayerPrefs keeps the value across
            // scene reloads and sessions.
            maxDamage = 10;
        }
      playerHealth = 100;
       attackPowers = new int[3];
        enemyDamages = new int[3];
        currentStage = 1;
       
        //スタートしたら敵１が出る
        int index = currentStage - 1;
        // currentStage was just set to 1, so index is 0 and this swap exchanges element 0 with
        // itself, leaving the stage arrays unchanged.
        int tempHealth = enemyHealths[0];
        int tempMinDamage = enemyMinDamages[0];
        int tempMaxDamage = enemyMaxDamages[0];
        enemyHealths[0] = enemyHealths[index];
        enemyMinDamages[0] = enemyMinDamages[index];
        enemyMaxDamages[0] = enemyMaxDamages[index];
        enemyHealths[index] = tempHealth;
        enemyMinDamages[index] = tempMinDamage;
        enemyMaxDamages[index] = tempMaxDamage;
        // Integer Random.Range excludes maxDamage, so with a minDamage of 1 and maxDamage 10 each
        // button gets 1 to 9.
        attackPowers[0] = UnityEngine.Random.Range(minDamage, maxDamage);//それぞれ範囲内からランダムに選出
        attackPowers[1] = UnityEngine.Random.Range(minDamage, maxDamage);
        attackPowers[2] = UnityEngine.Random.Range(minDamage, maxDamage);

        attackButtons[0].GetComponentInChildren<Text>().text = $"攻撃力\n{attackPowers[0]}";//ボタンによって攻撃力が変わる
        attackButtons[1].GetComponentInChildren<Text>().text = $"攻撃力\n{attackPowers[1]}";
        attackButtons[2].GetComponentInChildren<Text>().text = $"攻撃力\n{attackPowers[2]}";

        enemyHealthTexts[0].text = $"HP: {enemyHealths[0]}";
        enemyRandomText.text = $"攻撃力\n{enemyMinDamages[0]}～{enemyMaxDamages[0]}";
        playerRandomText.text = $"攻撃力\n{minDamage}～{maxDamage}";
        currentStageText.text = $"ステージ：{currentStage}";
        playerHealthText.text = $"HP: {playerHealth}";
        recoveryCountText.text = $"全回復\nあと{recoveryCount}回";
       playerdamageText.gameObject.SetActive(false);
        enemydamageTexts[0].gameObject.SetActive(false);

        // Relies on SoundManager.Instance having been set in its Awake before this Start runs.
        SoundManager.Instance.PlayBGM(BGMSoundData.BGM.Quest);

        gameOverText.gameObject.SetActive(false);
        winText.gameObject.SetActive(false);
        retryButton.gameObject.SetActive(false);
        nextStageButton.gameObject.SetActive(false);

        upArrow.gameObject.SetActive(false);
        allclearText.gameObject.SetActive(false);

        resetstop.gameObject.SetActive(false);
       
        EnableButtons();
    }
    public void Update()
    {
        // Pressing R reloads the scene at any time, mid-turn included.
        if (Input.GetKeyDown(KeyCode.R))
        {
            RetryGame();
        }
    }

    public void AttackButton1Click()
    {
        damage = attackPowers[0];
        PlayerAttack();
    }

    public void AttackButton2Click()
    {
        damage = attackPowers[1];
        PlayerAttack();
    }

    public void AttackButton3Click()
    {
        damage = attackPowers[2];
        PlayerAttack();
    }

    public void Recovery()
    {
        if (recoveryCount >= 1)
        {
            // Heals to a fixed 100 rather than adding, and hides every button so no second action
            // can be taken before EnemyAttack runs a second later.
            playerHealth = 100;
            playerHealthText.text = "HP: " + playerHealth.ToString();

            attackButtons[0].gameObject.SetActive(false);
            attackButtons[1].gameObject.SetActive(false);
            attackButtons[2].gameObject.SetActive(false);
            recoveryButton.gameObject.SetActive(false);
            
            SoundManager.Instance.PlaySE(SESoundData.SE.Recovery);
            recoveryCount--;
            recoveryCountText.text = "全回復\nあと" + recoveryCount.ToString() + "回";
            // Invoke finds the method by its name string, so renaming EnemyAttack without updating
            // these strings silently stops the call.
            Invoke("EnemyAttack", 1f);
        }
    }

    public void PlayerAttack()
    {
        int index = currentStage - 1;
        // Health can go below zero and the label shows it, e.g. 30 - 35 gives -5.
        enemyHealths[index] -= damage;
        enemyHealthTexts[index].text = "HP: " + enemyHealths[index].ToString();
        
        SoundManager.Instance.PlaySE(SESoundData.SE.Attack);
        enemies[index].GetComponent<Shake>().DoShake();

        attackButtons[0].gameObject.SetActive(false);
        attackButtons[1].gameObject.SetActive(false);
        attackButtons[2].gameObject.SetActive(false);
        recoveryButton.gameObject.SetActive(false);
        enemydamageTexts[index].text = "-" + damage.ToString();
        enemydamageTexts[index].gameObject.SetActive(true);
       
        // Clears every enemy damage label, not just this stage's, one second later.
        Invoke("DeactivateEnemyDamageText", 1f);

        // Checked in order: a stage 3 defeat starts the ending, an earlier-stage defeat starts
        // Win, otherwise the enemy counterattacks; with health above 0 only the last branch
        // applies.
        if (enemyHealths[index] <= 0 && currentStage == 3)
        {
           saigoni1();
        }
        else if (enemyHealths[index] <= 0 && currentStage < 3)
        {
            Win();
           
        }
        else if (enemyHealths[index] >= 0)
        {
            // 敵が生存している場合、敵の攻撃処理を実行
            Invoke("EnemyAttack", 1f);
        }
    }
        void EnemyAttack()
    {
        // Rolls from the current stage's range with the upper bound excluded, so stage 3 deals 21
        // to 29; this local damage shadows the field, leaving the player's last attack value
        // untouched.
        int damage = UnityEngine.Random.Range(enemyMinDamages[currentStage - 1], enemyMaxDamages[currentStage - 1]);
        playerHealth -= damage;
        playerHealthText.text = "HP: " + playerHealth.ToString();
        playerdamageText.text = damage.ToString();
        player.GetComponent<Shake>().DoShake();
        SoundManager.Instance.PlaySE(SESoundData.SE.Attack);
        playerHealthText.text = $"HP: {playerHealth}";

        playerdamageText.gameObject.SetActive(true);
        playerdamageText.text = "-" + damage.ToString();
        SoundManager.Instance.PlaySE(SESoundData.SE.Attack);

        // At 0 or below the buttons stay hidden and GameOver ends the run; otherwise new attack
        // values appear after one second.
        if (playerHealth <= 0)
        { 
            GameOver();
        }
        else
        { 
            playerdamageText.gameObject.SetActive(true);
            Invoke("PlayerCanAttack", 1f);
        }
    }

    private void saigoni1()
    {
        // The final enemy gets a 3-second fade and shake and is destroyed after 3 seconds, before
        // saigoni2 runs at 5 seconds.
        enemies[currentStage - 1].GetComponent<FadeOutImage>().fadeOutDuration = 3f; //フェードアウトの時間
        enemies[currentStage - 1].GetComponent<FadeOutImage>().FadeOut();

        enemies[currentStage - 1].GetComponent<Shake>().shakeDuration = 3f;
        enemies[currentStage - 1].GetComponent<Shake>().DoShake();
       
       Destroy(enemies[currentStage - 1], 3f);

        SoundManager.Instance.PlayBGM(BGMSoundData.BGM.bgmStopbgm);
        SoundManager.Instance.PlaySE(SESoundData.SE.zisin);

        Invoke("saigoni2", 5f); // 演出が終了するまで待つ
       
    }
    private void saigoni2()
    {
        SoundManager.Instance.PlaySE(SESoundData.SE.end);
        allclearText.gameObject.SetActive(true);
        // saigoni3 shows the retry button 6 seconds after the clear text, 11 seconds after the
        // final hit.
        Invoke("saigoni3", 6f);
    }

    private void saigoni3()
    {
        retryButton.gameObject.SetActive(true);
    }

    private void DeactivateEnemyDamageText()
    {
        for (int i = 0; i < enemydamageTexts.Length; i++)
        {
            enemydamageTexts[i].gameObject.SetActive(false);
        }
    }

    private void PlayerCanAttack()
    {
        // Rerolls all three powers from the current maxDamage, so a raise from AddMaxDamage shows
        // up here; attackButtons must hold no more than three entries, since the loop indexes
        // attackPowers by button.
        attackPowers = new int[] { UnityEngine.Random.Range(minDamage, maxDamage), UnityEngine.Random.Range(minDamage, maxDamage), UnityEngine.Random.Range(minDamage, maxDamage) };

        for (int i = 0; i < attackButtons.Length; i++)
        {
            attackButtons[i].GetComponentInChildren<Text>().text = "攻撃力\n" + attackPowers[i].ToString();
            attackButtons[i].gameObject.SetActive(true);
        }
        recoveryButton.gameObject.SetActive(true);
        playerdamageText.gameObject.SetActive(false);
    }

    private void ResetButton()
    {
        // DisableButtons greys buttons out through interactable, unlike the SetActive hiding used
        // during turns.
        DisableButtons();
        recoveryButton.gameObject.SetActive(true);
    }

    void GameOver()
    {
        // Destroy takes effect at the end of the frame, so player.transform is still readable for
        // the particle position below.
        Destroy(player);
        gameOverText.gameObject.SetActive(true);

        GameObject particleInstance = Instantiate(playerParticlePrefab, player.transform.position, Quaternion.identity);
        particleInstance.transform.parent = null;
        particleInstance.GetComponent<ParticleSystem>().Play();

        retryButton.gameObject.SetActive(true);
        SoundManager.Instance.PlaySE(SESoundData.SE.GameOver);
    }

    private void Win()
    {
        // The enemy fades and shakes while Destroy removes it after 3 seconds; the attack buttons
        // stay hidden from PlayerAttack until NextStage shows them again.
        enemies[currentStage - 1].GetComponent<FadeOutImage>().FadeOut();
        enemies[currentStage - 1].GetComponent<Shake>().DoShake();

       // 演出終了後に敵を消す
       Destroy(enemies[currentStage - 1], 3f);
        winText.gameObject.SetActive(true);

        retryButton.gameObject.SetActive(false);
        
        SoundManager.Instance.PlaySE(SESoundData.SE.Win);

        // 勝利後に最大攻撃力を増やす
        Invoke("AddMaxDamage", 1f);

    }

    private void AddMaxDamage()
    {
        // Raises the maximum by the stage number just cleared: clearing stage 1 with max 10 gives
        // 11, then clearing stage 2 gives 13.
        maxDamage += currentStage;
        playerRandomText.text = $"攻撃力\n{minDamage}～{maxDamage}";
        SoundManager.Instance.PlaySE(SESoundData.SE.LvUp);

        upArrow.SetActive(true);
        nextStageButton.SetActive(true);
        Invoke("HideUpArrow", 2f);

        // 最大攻撃力値を保存
        SaveMaxDamage();
    }

    private void HideUpArrow()
    {
        upArrow.SetActive(false);
    }

    private void SaveMaxDamage()
    {
        // 最後に取得した攻撃力値を保存
        if (maxDamage > PlayerPrefs.GetInt("MaxDamage"))
        {
            // GetInt returns 0 when the key is absent, so the first save goes through, and a lower
            // value never overwrites a higher saved one.
            PlayerPrefs.SetInt("MaxDamage", maxDamage);
        }
    }

    public void NextStage()
    {
        // Activates the next enemy before incrementing, since enemies[currentStage] is the next
        // stage's object under the zero-based index: leaving stage 1 activates enemies[1] and
        // currentStage becomes 2. Player health carries over; only its label is refreshed.
        enemies[currentStage].SetActive(true);
        currentStage++;

        currentStageText.text = "ステージ " + currentStage.ToString();
        playerHealthText.text = "HP: " + playerHealth.ToString();
        enemyHealthTexts[currentStage - 1].text = "HP: " + enemyHealths[currentStage - 1].ToString();
        playerRandomText.text = $"攻撃力\n{minDamage}～{maxDamage}";
        enemyRandomText.text = $"攻撃力\n{enemyMinDamages[currentStage - 1]}～{enemyMaxDamages[currentStage - 1]}";

        gameOverText.gameObject.SetActive(false);
        winText.gameObject.SetActive(false);
        attackButtons[0].gameObject.SetActive(true);
        attackButtons[1].gameObject.SetActive(true);
        attackButtons[2].gameObject.SetActive(true);
        recoveryButton.gameObject.SetActive(true);
        retryButton.gameObject.SetActive(false);
        nextStageButton.SetActive(false);
    }

    private void DisableButtons()
    {
        for (int i = 0; i < attackButtons.Length; i++)
        {
            attackButtons[i].interactable = false;
        }
        recoveryButton.interactable = false;
    }

    private void EnableButtons()
    {
        for (int i = 0; i < attackButtons.Length; i++)
        {
            attackButtons[i].interactable = true;
        }
        recoveryButton.interactable = true;
    }

    public void RetryGame()
    {
        // Reloading rebuilds this controller, so stage, health, enemy health and heals reset,
        // while PlayerPrefs and the persistent SoundManager carry over.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void OnResetButtonClicked()
    {
        // Only opens the confirm panel; nothing changes until the Yes button is pressed.
        confirmText.text = "※注意\n最大攻撃力を\n初期値の10に\n戻します。\n一度戻すと\n元には戻せません。\nよろしいですか？";
        resetstop.gameObject.SetActive(true);
        SoundManager.Instance.PlaySE(SESoundData.SE.Pi);
    }

    public void OnYesButtonClicked()
    {
        confirmText.text = "攻撃力を\n初期化しました。";

        // Resets both the live and the saved maximum, then rerolls the visible attack powers so
        // they fit the new range; the panel closes after 2 seconds.
        maxDamage = 10;
        PlayerPrefs.SetInt("MaxDamage", maxDamage);

        playerRandomText.text = $"攻撃力\n{minDamage}～{maxDamage}";
        attackPowers[0] = UnityEngine.Random.Range(minDamage, maxDamage);
        attackPowers[1] = UnityEngine.Random.Range(minDamage, maxDamage);
        attackPowers[2] = UnityEngine.Random.Range(minDamage, maxDamage);

        attackButtons[0].GetComponentInChildren<Text>().text = $"攻撃力\n{attackPowers[0]}";
        attackButtons[1].GetComponentInChildren<Text>().text = $"攻撃力\n{attackPowers[1]}";
        attackButtons[2].GetComponentInChildren<Text>().text = $"攻撃力\n{attackPowers[2]}";
        SoundManager.Instance.PlaySE(SESoundData.SE.Attack);
        Invoke("HideConfirmText", 2f);
    }

    public void OnNoButtonClicked()
    {
        // Closes the panel with the saved maximum left as it was.
        resetstop.gameObject.SetActive(false);
        SoundManager.Instance.PlaySE(SESoundData.SE.Pi);
    }

    private void HideConfirmText()
    {
        resetstop.gameObject.SetActive(false);
    }
    public void QuitGame()
    {
        // Application.Quit has no effect when running in the editor.
        Application.Quit();
    }
}
