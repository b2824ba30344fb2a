/*
 * Runs the end-of-match screen for the local player and the opponent, and drives the rematch bet
 * popup and the timed return to the main menu. Awake records each animated element's starting
 * position and scale. Show pushes those elements to their hidden start state, and CoroutineShow
 * then tweens them back to the recorded values. At the end of that intro a countdown loads the
 * main menu. Rematch events pause the countdown, open or close the bet panel, or hide the whole
 * screen. Show also fetches both players' RC balances over HTTP and writes them into the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static DG.Tweening.DOTween;
using UnityEngine.Networking;
public class GameOverCanvas : MonoBehaviour
{
    /// <summary>
    /// JsonUtility fills only public fields of a [Serializable] class, and only those whose names
    /// match the JSON keys, so these field names must stay as they are.
    /// </summary>
    [Serializable]
    private class PlayerRcApiResponse
    {
        public bool ok;
        public int player_id;
        public float rc;
        public string error;
    }

    /// <summary>
    /// CoroutineCountdown lowers this value in place and nothing resets it. A paused countdown
    /// therefore resumes from the seconds left, not from 15.
    /// </summary>
    public float returnToMenuCountdown = 15f;

    public bool showOnLoad;
    private CanvasGroup canvasGroup;

    [Header("Intro items")]
    public RectTransform[] middleScalingItems;
    public RectTransform[] comingFromMiddle;
    public RectTransform[] prizeFrames;
    public RectTransform[] comingDown;

    [Header("Values")]
    public TMP_Text p1_name;
    public TMP_Text p1_l10;
    public TMP_Text p2_name;
    public TMP_Text p2_l10;
    public GameObject p1_red;
    public GameObject p2_red;
    public GameObject p1_blue;
    public GameObject p2_blue;
    public Image p1_icon;
    public Image p2_icon;
    public Sprite redIcon;
    public Sprite blueIcon;
    public RectTransform p1_winner;
    public RectTransform p2_winner;

    [Header("Game Over Data")]
    public Button btnRematch;
    public Button btnLeave;
    public GameObject rematchWarningLoser;
    public TMP_Text txtRewardRC;
    public TMP_Text txtRewardCC;
    public TMP_Text countdownTxt;
    private string returningToMenuText;

    [Header("Rematch panel")]
    public CanvasGroup rematchPanel;              // whole popup panel CanvasGroup
    public RectTransform rematchPopup;          // the inner popup box (scale animation)
    public TMP_Text txtMyRCBalance;
    public TMP_Text txtOpponentRCBalance;
    public TMP_Text txtSelectedBet;
    public Slider    betSlider;
    public Button    btnConfirmBet;
    public Button    btnCancelBet;

    /// <summary>
    /// Awake sets this, so the last GameOverCanvas to wake is the one other code reaches.
    /// </summary>
    public static GameOverCanvas instance;
    Team winningTeam;
    Team myTeam;
    /// <summary>
    /// This is set only when the local team wins. Otherwise it keeps its earlier value, which is 0
    /// on a first show.
    /// </summary>
    float rcPrize;

    private Dictionary<RectTransform, Vector3> OriginalPositions;
    private Dictionary<RectTransform, Vector3> OriginalScales;

    Coroutine countdownCoroutine;
    private void Awake()
    {
        instance = this;
        canvasGroup = GetComponent<CanvasGroup>();
        // The screen starts invisible and unclickable. Show only turns the input flags back on,
        // and CoroutineShow fades the alpha in.
        Hide();
        // This has to run before any Show call, because Show overwrites the very positions and
        // scales it records.
        CollectOriginalPositionsAndScales();
        // The countdown label's text, taken from the scene, is kept as a template.
        // CoroutineCountdown replaces "{t}" in it on each tick.
        returningToMenuText = countdownTxt.text;
    }

    private void Start()
    {
        if (showOnLoad)
        {
            // With no LevelLoadManager, placeholder players are created so that Setup has names
            // and records to show. The Show call below makes the local Red team the winner.
            if (LevelLoadManager.instance == null)
            {
                LevelLoadManager.myPlayer = new MatchmadePlayer
                {
                    Name = "test p1",
                    l10_wins = 3,
                    l10_losses = 1
                };

                LevelLoadManager.opponentPlayer = new MatchmadePlayer
                {
                    Name = "test p2",
                    l10_wins = 1,
                    l10_losses = 3
                };
            }
            Show(Team.Red, Team.Red, 3, 1);
        }

        btnRematch.onClick.AddListener(OnBtnRematchClicked);
        btnLeave.onClick.AddListener(OnBtnLeaveGameClicked);
        betSlider.onValueChanged.AddListener(OnBetSliderValueChanged);
        // Confirming sends the slider's value as the bet, and cancelling sends 0.
        btnConfirmBet.onClick.AddListener(() => NetPlayer.localPlayer.AcceptRematch(betSlider.value));
        btnCancelBet.onClick.AddListener(() => NetPlayer.localPlayer.AcceptRematch(0));
    }
    private void OnBetSliderValueChanged(float value)
    {
        // The slider's float is cut down to an int before it is formatted, so 12.9 shows as 12.
        txtSelectedBet.text = CoinHelper.FormatString((int)value);
    }

    private void OnBtnRematchClicked()
    {
        NetPlayer.localPlayer.RequestRematch();
        // Asking for a rematch locks both buttons and stops the countdown until the request is
        // settled.
        SetRematchPendingState(true);
    }

    public void OnRematchRequested()
    {
        // The bet panel opens only for the player whose team won.
        if (winningTeam == myTeam)
        {
            ShowRematchPanel();
        }
    }

    /// <summary>
    /// btnRematch is turned off whether the state is set or cleared, so a player can ask for a
    /// rematch only once per screen. Clearing restarts the countdown from whatever
    /// returnToMenuCountdown still holds, in place of any countdown still running.
    /// </summary>
    private void SetRematchPendingState(bool val)
    {
        btnRematch.interactable = false;
        // Leave is locked while a rematch is pending and unlocked again when it is cleared.
        btnLeave.interactable = !val;
        if (val)
        {
            if (countdownCoroutine != null)
                StopCoroutine(countdownCoroutine);
        }
        else
        {
            if (countdownCoroutine != null)
                StopCoroutine(countdownCoroutine);
            countdownCoroutine = StartCoroutine(CoroutineCountdown());
        }
    }

    private void OnBtnLeaveGameClicked()
    {
        LevelLoadManager.LoadLevel("MainMenu");
    }
    private void CollectOriginalPositionsAndScales()
    {
        OriginalPositions = new Dictionary<RectTransform, Vector3>();
        OriginalScales = new Dictionary<RectTransform, Vector3>();
        foreach (var item in comingFromMiddle)
        {
            // These arrays use Add without a check, so an item listed twice in comingFromMiddle
            // throws. The arrays below skip anything already recorded, which keeps the first
            // values stored for an item shared between arrays.
            OriginalPositions.Add(item, item.position);
            OriginalScales.Add(item, item.localScale);
        }

        foreach (var item in middleScalingItems)
        {
            if (!OriginalPositions.ContainsKey(item))
            {
                OriginalPositions.Add(item, item.position);
            }
            if (!OriginalScales.ContainsKey(item))
            {
                OriginalScales.Add(item, item.localScale);
            }
        }
        foreach (var item in comingDown)
        {
            if (!OriginalPositions.ContainsKey(item))
            {
                OriginalPositions.Add(item, item.position);
            }
            if (!OriginalScales.ContainsKey(item))
            {
                OriginalScales.Add(item, item.localScale);
            }
        }

        foreach (var item in prizeFrames)
        {
            if (!OriginalPositions.ContainsKey(item))
            {
                OriginalPositions.Add(item, item.position);
            }
            if (!OriginalScales.ContainsKey(item))
            {
                OriginalScales.Add(item, item.localScale);
            }
        }
    }

    private void Hide()
    {
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;

        // The rematch popup is hidden along with the screen, so a later Show starts with it
        // closed.
        rematchPanel.alpha = 0;
        rematchPanel.blocksRaycasts = false;
        rematchPanel.interactable = false;
    }

    public void Setup(Team winningTeam, Team myTeam, int redScore, int blueScore)
    {
        this.winningTeam = winningTeam;
        this.myTeam = myTeam;
        p1_winner.gameObject.SetActive(false);
        p2_winner.gameObject.SetActive(false);
        // p1 is always the local player and p2 the opponent. Only the colour markers and icons
        // swap with the local team, so a Blue local player gets the blue marker and icon on p1.
        if (myTeam == Team.Red)
        {
            p1_red.SetActive(true);
            p1_blue.SetActive(false);
            p2_red.SetActive(false);
            p2_blue.SetActive(true);
            p1_icon.sprite = redIcon;
            p2_icon.sprite = blueIcon;
        }
        else
        {
            p1_red.SetActive(false);
            p1_blue.SetActive(true);
            p2_red.SetActive(true);
            p2_blue.SetActive(false);
            p1_icon.sprite = blueIcon;
            p2_icon.sprite = redIcon;
        }

        p1_name.text = LevelLoadManager.myPlayer.Name;
        p2_name.text = LevelLoadManager.opponentPlayer.Name;
        p1_l10.text = $"L10  {LevelLoadManager.myPlayer.l10_wins}-{LevelLoadManager.myPlayer.l10_losses}";
        p2_l10.text = $"L10  {LevelLoadManager.opponentPlayer.l10_wins}-{LevelLoadManager.opponentPlayer.l10_losses}";
        // The winner badge goes on p1 when the local team won and on p2 otherwise.
        if (myTeam == winningTeam)
        {
            p1_winner.gameObject.SetActive(true);
            p2_winner.gameObject.SetActive(false);
        }
        else
        {
            p1_winner.gameObject.SetActive(false);
            p2_winner.gameObject.SetActive(true);
        }
    }

    public void Show(Team winningTeam, Team myTeam, int redScore, int blueScore)
    {
        Setup(winningTeam, myTeam, redScore, blueScore);
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;

        foreach (var item in middleScalingItems)
        {
            // Only the X scale is set to zero, so these items grow sideways back to their recorded
            // scale.
            item.localScale = new Vector3(0, item.localScale.y, item.localScale.z);
        }
        foreach (var item in comingFromMiddle)
        {
            // These items start at the horizontal centre of the screen, at their recorded height,
            // with zero width. They then move outward as they grow.
            item.position = new Vector3(Screen.width / 2f, OriginalPositions[item].y);
            item.localScale = new Vector3(0, OriginalScales[item].y, OriginalScales[item].z);
        }
        foreach (var item in comingDown)
        {
            // These items start at world Y 0.3 with zero height, and CoroutineShow moves them back
            // to their recorded place.
            item.position = new Vector3(OriginalPositions[item].x, 0.3f);
            item.localScale = new Vector3(OriginalScales[item].x, 0, OriginalScales[item].z);
        }
        foreach (var item in prizeFrames)
        {
            item.localScale = new Vector3(0, 0, 0);
        }
        if (winningTeam == myTeam)
        {
            this.rcPrize = 8.2f;
        }
        // Only the winner can press Rematch. The rematchWarningLoser object is active under
        // exactly the same condition.
        btnRematch.interactable = winningTeam == myTeam;
        rematchWarningLoser.SetActive(winningTeam == myTeam);

        StartCoroutine(CoroutineShow());
        // The balance fetch runs alongside the intro animation rather than waiting for it to
        // finish.
        StartCoroutine(CoroutineFetchAndUpdateBalances());
    }
    IEnumerator CoroutineShow()
    {
        // Timeline: a 0.5s fade, then the middle items, then moving items 0.1s later, prize frames
        // 0.1s after that, counters 0.1s later, and the falling items after one more second. That
        // puts the falling items at about 1.8s.
        float longAnimDuration = 0.5f;
        float scaleTime = 0.2f;
        float moveTime = 0.3f;
        canvasGroup.DOFade(1, longAnimDuration).SetEase(Ease.InOutBack);
        yield return new WaitForSeconds(longAnimDuration);
        foreach (var item in middleScalingItems)
        {
            item.DOScale(OriginalScales[item], scaleTime).SetEase(Ease.InOutBack);
        }
        yield return new WaitForSeconds(scaleTime * 0.5f);
        foreach (var item in comingFromMiddle)
        {
            item.DOMove(OriginalPositions[item], moveTime).SetEase(Ease.InOutBack);
            item.DOScale(OriginalScales[item], scaleTime).SetEase(Ease.InOutBack);
        }
        yield return new WaitForSeconds(scaleTime * 0.5f);
        foreach (var item in prizeFrames)
        {
            // Prize frames scale to exactly one, not to a recorded scale.
            item.DOScale(Vector3.one, scaleTime).SetEase(Ease.InOutBack);
        }
        yield return new WaitForSeconds(scaleTime * 0.5f);
        // RC counts up at 10 per second, so a prize of 8.2 takes about 0.82s. CC counts to 100 at
        // 100 per second, which takes about one second.
        StartCoroutine(CoroutineSetTextNumber(rcPrize, txtRewardRC, 10, "N1", "+", " RC"));
        StartCoroutine(CoroutineSetTextNumber(100, txtRewardCC, 100, "N0", "+", " CC"));
        yield return new WaitForSeconds(1f);
        foreach (var item in comingDown)
        {
            item.DOMove(OriginalPositions[item], moveTime).SetEase(Ease.InOutBack);
            item.DOScale(OriginalScales[item], 0.3f).SetEase(Ease.InOutBack);
        }
        // Not while a rematch is pending or under way, nor again after a cancel has started it.
        if (btnLeave.interactable && canvasGroup.interactable && countdownCoroutine == null)
            countdownCoroutine = StartCoroutine(CoroutineCountdown());
    }

    IEnumerator CoroutineSetTextNumber(float number, TMP_Text text, float speed = 100, string formatting = "N0", string prefix = "", string suffix = "")
    {
        float t = 0;
        // The count grows by deltaTime times speed each frame, and the last step can pass the
        // target. The line after the loop sets the exact value, and a target of zero or less shows
        // only that final value.
        while (t < number)
        {
            t += Time.deltaTime * speed;
            text.text = prefix + t.ToString(formatting) + suffix;
            yield return null;
        }
        text.text = prefix + number.ToString(formatting) + suffix;
    }

    IEnumerator CoroutineCountdown()
    {
        TextColorFlash textColorFlash = countdownTxt.GetComponent<TextColorFlash>();
        while (returnToMenuCountdown > 0)
        {
            // The value is lowered before it is shown. A start of 15 shows 14 first and 0 last,
            // then waits one more second, so the menu loads after 15 seconds.
            returnToMenuCountdown--;
            countdownTxt.text = returningToMenuText.Replace("{t}", returnToMenuCountdown.ToString("N0"));
            if (returnToMenuCountdown < 5)
            {
                // From the display of 4 downward, the TextColorFlash duration is set to 5.
                textColorFlash.duration = 5f;
            }
            // Realtime waits keep the countdown running even when Time.timeScale changes.
            yield return new WaitForSecondsRealtime(1f);
        }
        LevelLoadManager.LoadLevel("MainMenu");
    }

    public void ShowRematchPanel()
    {
        SetRematchPendingState(true);
        StartCoroutine(CoroutineShowRematchPanel());
        // The bet can go up to the smaller of the two balances.
        betSlider.maxValue = LevelLoadManager.myPlayer.rc < LevelLoadManager.opponentPlayer.rc ? LevelLoadManager.myPlayer.rc : LevelLoadManager.opponentPlayer.rc;
    }

    IEnumerator CoroutineShowRematchPanel()
    {
        // The popup box is shrunk to zero before each opening. The panel fades in, and 0.1s later
        // the box grows to full size.
        rematchPopup.localScale = new Vector3(0, 0, 0);
        rematchPanel.blocksRaycasts = true;
        rematchPanel.interactable = true;
        rematchPanel.DOFade(1, 0.3f).SetEase(Ease.InOutBack);
        yield return new WaitForSeconds(0.1f);
        rematchPopup.DOScale(1, 0.2f).SetEase(Ease.OutBack);
        yield return new WaitForSeconds(0.2f);
    }

    public void OnRematchCancelled()
    {
        // Clearing the pending state restarts the countdown from the seconds that were left.
        SetRematchPendingState(false);
        StartCoroutine(CoroutineHideRematchPanel());
    }

    /// <summary>
    /// A rematch under way hides the screen and stops the countdown back to the menu.
    /// </summary>
    public void OnRematchStarted()
    {
        if (countdownCoroutine != null)
            StopCoroutine(countdownCoroutine);
        // Setting this to null lets a later Show start a fresh countdown at the end of its intro.
        countdownCoroutine = null;
        // SetRematchPendingState locked Leave, and Show never unlocks it, so it is unlocked here
        // for the next showing.
        btnLeave.interactable = true;
        Hide();
    }

    IEnumerator CoroutineHideRematchPanel()
    {
        // The box shrinks first and the panel fades afterwards. The panel's raycast and
        // interactable flags are left unchanged here.
        rematchPopup.DOScale(0, 0.2f).SetEase(Ease.InBack);
        yield return new WaitForSeconds(0.2f);
        rematchPanel.DOFade(0, 0.3f).SetEase(Ease.InOutBack);
        yield return new WaitForSeconds(0.3f);
    }

    IEnumerator CoroutineFetchAndUpdateBalances()
    {
        var my = LevelLoadManager.myPlayer;
        var opp = LevelLoadManager.opponentPlayer;
        // A null base counts as empty. Trimming the slash keeps the request path at a single
        // slash.
        string baseUrl = (GameManager.DedicatedInternalApiBase ?? "").TrimEnd('/');

        if (string.IsNullOrEmpty(baseUrl) || my == null || opp == null)
        {
            // Without a base URL or both players, no request is made, and the balances already
            // stored are shown.
            ApplyRcBalancesToUi(null);
            yield break;
        }

        // A UserId of zero or less is not fetched. The opponent is skipped when it shares the
        // local player's id, so no id is fetched twice.
        if (my.UserId > 0)
        {
            yield return FetchPlayerRcAndApply(baseUrl, my);
        }

        if (opp.UserId > 0 && opp.UserId != my.UserId)
        {
            yield return FetchPlayerRcAndApply(baseUrl, opp);
        }

        // The requests run one after the other. The UI is written once, after both have finished,
        // with whatever balances were stored.
        ApplyRcBalancesToUi(null);
    }

    private void ApplyRcBalancesToUi(string loadingPlaceholder)
    {
        var my = LevelLoadManager.myPlayer;
        var opp = LevelLoadManager.opponentPlayer;
        // A non-null placeholder replaces both balances. Otherwise each shows two decimals, so
        // 12.5 becomes "12.50", and a missing player shows "0.00".
        string myText = loadingPlaceholder ?? (my != null ? my.rc.ToString("N2") : "0.00");
        string oppText = loadingPlaceholder ?? (opp != null ? opp.rc.ToString("N2") : "0.00");
        if (txtMyRCBalance != null)
        {
            txtMyRCBalance.text = myText;
        }
        if (txtOpponentRCBalance != null)
        {
            txtOpponentRCBalance.text = oppText;
        }
    }

    private IEnumerator FetchPlayerRcAndApply(string baseUrl, MatchmadePlayer player)
    {
        string url = $"{baseUrl}/players/{player.UserId}/rc";
        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            yield return req.SendWebRequest();
            // Any status other than 200, including a failed connection, logs the error and leaves
            // player.rc as it was.
            if (req.responseCode != 200)
            {
                Logger.Log($"Player RC fetch HTTP {req.responseCode}: {req.error} {url}");
                yield break;
            }

            string body = req.downloadHandler != null ? req.downloadHandler.text : "";
            if (string.IsNullOrEmpty(body))
                yield break;

            PlayerRcApiResponse data = JsonUtility.FromJson<PlayerRcApiResponse>(body);
            if (data != null && data.ok)
            {
                // Only an "ok" reply overwrites the balance. A reply that is not ok and has no
                // error text changes nothing and logs nothing.
                player.rc = data.rc;
            }
            else if (data != null && !string.IsNullOrEmpty(data.error))
            {
                Logger.Log("Player RC fetch: " + data.error + " (" + url + ")");
            }
        }
    }
}
