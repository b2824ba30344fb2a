using System.Collections;
using Mirror;
using UnityEngine;

public class Puck : NetworkBehaviour
{
    public Team team;
    public float maxPull = 2f;
    Coroutine resetCoroutine;

    /// <summary>
    /// The aim while this is the local player's SelectedPuck: from the pointer back to the puck, no
    /// longer than maxPull, so that pulling back shoots forward.
    /// </summary>
    public Vector2 lineEnd
    {
        get
        {
            Vector2 pull = (Vector2)transform.position - (Vector2)Camera.main.ScreenToWorldPoint(NetPlayer.curPosition);
            return pull.magnitude > maxPull ? pull.normalized * maxPull : pull;
        }
    }

    public void ScheduleReset(Vector3 position, float delay)
    {
        UnscheduleReset();
        resetCoroutine = StartCoroutine(CoroutineReset(position, delay));
    }

    public void UnscheduleReset()
    {
        if (resetCoroutine != null)
            StopCoroutine(resetCoroutine);
        resetCoroutine = null;
    }

    IEnumerator CoroutineReset(Vector3 position, float delay)
    {
        yield return new WaitForSeconds(delay);
        transform.position = position;
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        resetCoroutine = null;
        Logger.Log($"{name} put back at {position}");
    }
}
