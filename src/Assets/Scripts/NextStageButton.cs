/*
 * Wires its own Button to GameController.NextStage by adding a click listener in Start, then hides
 * the object; gameController must be assigned in the inspector for the click to reach it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NextStageButton : MonoBehaviour
{
    [SerializeField] private GameController gameController;
    private Button nextStageButton;

    private void Start()
    {
        // ゲームオブジェクトに付いているButtonコンポーネントを取得
        nextStageButton = GetComponent<Button>();

        // ボタンのクリック時に呼ばれるメソッドを登録
        nextStageButton.onClick.AddListener(NextStage);

        // ボタンを非表示にする
        nextStageButton.gameObject.SetActive(false);
    }

    private void NextStage()
    {
        // GameControllerで実装したNextStageメソッドを呼び出す
        gameController.NextStage();
    }
}
