/*
 * Shows the score and passes the model on to HPView. On start it hides the pause button whenever
 * the share button is shown, which happens when no premium purchase and no facebook_id are stored.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class GameView : MonoBehaviour {

    public Text scoreText;
    public Button pauseButton;
    public Text pauseText;
    public HPView hpView;

    void Start()
    {
        bool showsShareButton =
            ZPlayerPrefs.GetInt("premium_purchased") == 0 && string.IsNullOrEmpty(ZPlayerPrefs.GetString("facebook_id"));

        // シェアボタンを表示する場合はポーズボタンを隠す
        pauseButton.gameObject.SetActive(!showsShareButton);
    }

    public void UpdateUI(GameModel gameModel)
    {
        scoreText.text = gameModel.score.ToString();

        hpView.UpdateUI(gameModel);
    }
}
