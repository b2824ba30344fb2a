/*
 * Switches the red objects on and the blue ones off for Red, or the reverse for Blue; Awake
 * registers the instance.
 */
using UnityEngine;

public class TeamSpecificEffects : MonoBehaviour
{
    public static TeamSpecificEffects instance;
    public GameObject[] redObjects;
    public GameObject[] blueObjects;

    void Awake()
    {
        instance = this;
    }

    public void SetTeamSpecificEffects(Team team)
    {
        foreach (GameObject go in redObjects)
            go.SetActive(team == Team.Red);
        foreach (GameObject go in blueObjects)
            go.SetActive(team == Team.Blue);
    }
}
