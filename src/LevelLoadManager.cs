/*
 * Holds the two matchmade players in static fields and loads scenes by name; Awake registers the
 * instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoadManager : MonoBehaviour
{
    public static LevelLoadManager instance;
    // What matchmaking handed over
    public static MatchmadePlayer myPlayer;
    public static MatchmadePlayer opponentPlayer;

    void Awake()
    {
        instance = this;
    }

    public static void LoadLevel(string levelName)
    {
        SceneManager.LoadScene(levelName);
    }
}
