/*
 * Runs a match on the host: once two different teams have joined, StartMatch resets the scores and
 * KickOff returns every puck and the ball to its start with Red to play. A shot from OnPointerUp
 * sets the selected puck moving, and a coroutine waits for all bodies to stop before passing the
 * turn. OnGoal either kicks off again after a second or ends the match through RpcGameOver. With
 * an API base set, the start and the result are reported to the match backend.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Networking;

public class GameManager : NetworkBehaviour
{
    public static GameManager instance;
    public static Team MyTeam;
    public static Puck SelectedPuck;
    // The match backend, this match's id and the server's secret, as the server was started with them
    public static string DedicatedInternalApiBase;
    public static int DedicatedMatchId;
    public static string DedicatedServerSecret;

    [SyncVar]
    public Team SelectedTeam;
    [SyncVar]
    public bool m_isMoving;
    public Puck[] pucks;
    public Ball ball;
    public int redScore;
    public int blueScore;
    public int goalsToWin = 3;
    public float shotPower = 6f;
    public float stoppedSpeed = 0.05f;
    public bool CanProcessGoal;

    /// <summary>
    /// A set, so one team joining twice counts once and cannot start the match alone.
    /// </summary>
    HashSet<Team> joinedTeams = new HashSet<Team>();
    bool matchUnderWay;
    Rigidbody2D[] bodies;
    Vector3[] startPositions;
    Coroutine movingCoroutine;

    void Awake()
    {
        instance = this;
        // pucks and ball must be assigned before Awake. bodies holds the pucks in order and the
        // ball last, and startPositions matches it index by index, so with six pucks index 6 is
        // the ball.
        bodies = pucks.Select(p => p.GetComponent<Rigidbody2D>()).Append(ball.GetComponent<Rigidbody2D>()).ToArray();
        startPositions = bodies.Select(b => b.transform.position).ToArray();
    }

    public void OnMatchPlayerTeamAssigned(Team team)
    {
        if (!isServer)
            return;
        joinedTeams.Add(team);
        if (joinedTeams.Count == 2)
            StartMatch(0);
    }

    // Starts the match, or the rematch with its bet, unless one is already under way.
    public void StartMatch(float betRc)
    {
        // A repeated call while a match runs, such as another team assignment once both have
        // joined, does nothing.
        if (matchUnderWay)
            return;
        matchUnderWay = true;
        redScore = 0;
        blueScore = 0;
        KickOff(Team.Red);
        Logger.Log($"Match started, bet {betRc} RC");
        // Invariant culture keeps a bet of 1.5 as 1.5 rather than 1,5, giving
        // {"status":"in_progress","bet_rc":1.5}.
        Report(false, "{\"status\":\"in_progress\",\"bet_rc\":" + betRc.ToString(CultureInfo.InvariantCulture) + "}");
    }

    public Puck GetClosestPuck(Vector2 position)
    {
        // Only pucks of the team to play are candidates; none gives null, and of equally near
        // pucks the first in the array wins.
        return pucks.Where(p => p.team == SelectedTeam).OrderBy(p => ((Vector2)p.transform.position - position).magnitude).FirstOrDefault();
    }

    public void OnPointerUp(Vector2 direction)
    {
        if (SelectedPuck == null || m_isMoving)
            return;
        SelectedPuck.GetComponent<Rigidbody2D>().velocity = direction * shotPower;
        m_isMoving = true;
        Logger.Log($"{SelectedTeam} shoots {SelectedPuck.name} towards {direction}");
        movingCoroutine = StartCoroutine(CoroutineWaitUntilStopped());
    }

    IEnumerator CoroutineWaitUntilStopped()
    {
        // Waits at least one frame, then until every body, the ball included, is no faster than
        // stoppedSpeed; the remaining crawl is zeroed so nothing drifts into the next turn.
        do
            yield return null;
        while (bodies.Any(b => b.velocity.magnitude > stoppedSpeed));
        foreach (Rigidbody2D body in bodies)
            body.velocity = Vector2.zero;
        m_isMoving = false;
        SelectedPuck = null;
        SelectedTeam = SelectedTeam == Team.Red ? Team.Blue : Team.Red;
        Logger.Log($"All stopped, {SelectedTeam} to play");
    }

    // team is the goal's own team, so the other team scores. Goals are refused until the kick-off.
    public void OnGoal(Team team)
    {
        CanProcessGoal = false;
        if (team == Team.Red)
            blueScore++;
        else
            redScore++;
        Logger.Log($"Score: Red {redScore} - Blue {blueScore}");
        // Only one score rises per goal, so only one side can reach goalsToWin: with 3, Red
        // scoring into the blue goal at 2-1 ends the match 3-1 for Red.
        if (redScore >= goalsToWin || blueScore >= goalsToWin)
            EndMatch(redScore >= goalsToWin ? Team.Red : Team.Blue);
        else
            StartCoroutine(CoroutineKickOff(team));
    }

    IEnumerator CoroutineKickOff(Team conceded)
    {
        yield return new WaitForSeconds(1f);
        KickOff(conceded);
        Logger.Log($"Kick-off, {conceded} to play");
    }

    void KickOff(Team toPlay)
    {
        // A pending wait from the last shot is stopped so it cannot flip the turn after this
        // reset.
        if (movingCoroutine != null)
            StopCoroutine(movingCoroutine);
        for (int i = 0; i < bodies.Length; i++)
        {
            bodies[i].transform.position = startPositions[i];
            bodies[i].velocity = Vector2.zero;
        }
        m_isMoving = false;
        SelectedPuck = null;
        SelectedTeam = toPlay;
        CanProcessGoal = true;
    }

    void EndMatch(Team winner)
    {
        matchUnderWay = false;
        Logger.Log($"{winner} wins {redScore}-{blueScore}");
        RpcGameOver(winner, redScore, blueScore);
        // For example {"winner_team":"Red","red_score":3,"blue_score":1}.
        Report(true, $"{{\"winner_team\":\"{winner}\",\"red_score\":{redScore},\"blue_score\":{blueScore}}}");
    }

    [ClientRpc]
    void RpcGameOver(Team winner, int red, int blue)
    {
        GameOverCanvas.instance.Show(winner, MyTeam, red, blue);
    }

    void Report(bool winner, string jsonBody)
    {
        // Without an API base, as in a run without --api, nothing is reported.
        if (string.IsNullOrEmpty(DedicatedInternalApiBase))
            return;
        UnityWebRequest req = winner
            ? DedicatedMatchInternalApi.BuildWinnerRequest(DedicatedInternalApiBase, DedicatedMatchId, DedicatedServerSecret, jsonBody)
            : DedicatedMatchInternalApi.BuildRequest(DedicatedInternalApiBase, DedicatedMatchId, DedicatedServerSecret, jsonBody);
        StartCoroutine(CoroutineReport(req));
    }

    IEnumerator CoroutineReport(UnityWebRequest req)
    {
        using (req)
        {
            yield return req.SendWebRequest();
            DedicatedMatchInternalApi.LogIfFailed(req);
        }
    }
}
