/*
 * On the server, a trigger hit from a "Player"-tagged object counts as a goal for this Goal's
 * team, provided GameManager is accepting goals. A "Puck"-tagged object that enters gets a reset
 * scheduled, and Puck.UnscheduleReset is called if it leaves again.
 */
using Mirror;
using UnityEngine;

public class Goal : NetworkBehaviour
{
    public Team team;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Clients return early, so each goal is handled only once, on the server.
        if (!isServer) return;

        if (collision.gameObject.CompareTag("Player"))
        {
            if (GameManager.instance == null || !GameManager.instance.CanProcessGoal)
            {
                return;
            }
            Debug.Log($"GOAL! {team}",gameObject);
            Debug.Log(collision.gameObject.GetComponent<Ball>().name);
            GameManager.instance.OnGoal(team);
            // Returning here keeps a Player-tagged object from also going through the puck check.
            return;
        }

        if (collision.gameObject.CompareTag("Puck"))
        {
            Debug.Log("Puck goal", gameObject);
            var puckComponent = collision.gameObject.GetComponent<Puck>();
            Debug.Log(puckComponent.name);
            // The puck's position at the moment it entered is passed along with 0.5f.
            puckComponent.ScheduleReset(collision.transform.position, 0.5f);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!isServer) return;
        if (collision.gameObject.CompareTag("Puck"))
        {
            Debug.Log("Puck exit goal", gameObject);
            var puckComponent = collision.gameObject.GetComponent<Puck>();
            Debug.Log(puckComponent.name);
            puckComponent.UnscheduleReset();
        }
    }
}
