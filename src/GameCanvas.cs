/*
 * Shows each team's speech bubble with either a text or an emoji sprite, then hides it after
 * emoteDuration seconds. Both Show methods set the bubble's content and pass to ShowBubble.
 * ShowBubble switches the bubble between its text and emoji children, turns the bubble on and
 * replaces that team's pending hide coroutine.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameCanvas : MonoBehaviour
{
    public static GameCanvas instance;
    public EventTrigger gameInputPanel;
    public GameObject redBubble;
    public GameObject blueBubble;
    public TMP_Text redBubbleText;
    public TMP_Text blueBubbleText;
    public Image redBubbleEmoji;
    public Image blueBubbleEmoji;
    public Sprite[] emojis;
    public float emoteDuration = 2f;
    /// <summary>
    /// One pending hide per team, indexed by (int)team, so Red uses slot 0 and Blue slot 1.
    /// </summary>
    Coroutine[] hideCoroutines = new Coroutine[2];

    void Awake()
    {
        instance = this;
    }

    public void ShowTextEmote(string txtName, Team team)
    {
        (team == Team.Red ? redBubbleText : blueBubbleText).text = txtName;
        ShowBubble(team, true);
    }

    public void ShowEmojiEmote(int id, Team team)
    {
        (team == Team.Red ? redBubbleEmoji : blueBubbleEmoji).sprite = emojis[id];
        ShowBubble(team, false);
    }

    // A new emote restarts the bubble's time, so it always stays emoteDuration.
    void ShowBubble(Team team, bool isText)
    {
        GameObject bubble = team == Team.Red ? redBubble : blueBubble;
        (team == Team.Red ? redBubbleText : blueBubbleText).gameObject.SetActive(isText);
        (team == Team.Red ? redBubbleEmoji : blueBubbleEmoji).gameObject.SetActive(!isText);
        bubble.SetActive(true);
        if (hideCoroutines[(int)team] != null)
            StopCoroutine(hideCoroutines[(int)team]);
        hideCoroutines[(int)team] = StartCoroutine(CoroutineHideBubble(bubble));
    }

    IEnumerator CoroutineHideBubble(GameObject bubble)
    {
        yield return new WaitForSeconds(emoteDuration);
        bubble.SetActive(false);
    }
}
