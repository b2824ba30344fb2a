/*
 * Handles one player's networked side of a Mirror match: team assignment, text and emoji emotes,
 * puck aiming input, and rematch requests. Each action follows the same route: on the server it
 * runs at once and is broadcast by a ClientRpc, and on a client it is sent as a Command that the
 * server runs and then broadcasts. Pointer input is only hooked up on the owning client, which
 * picks the closest puck itself, and the server then picks again and its choice overwrites the
 * client's. The static localPlayer and curPosition fields expose the owning player and its pointer
 * position to other code.
 */
using System;

using Mirror;

using UnityEngine;
using UnityEngine.EventSystems;

using DG.Tweening;

public class NetPlayer : NetworkBehaviour
{
    /// <summary>
    /// Written on the server by setMyTeam and synced to clients; the owning client also writes it
    /// directly, so it holds the team before the sync arrives.
    /// </summary>
    [SyncVar]
    public Team myTeam;
    public static NetPlayer localPlayer;
    /// <summary>
    /// Static, so every instance shares it, but only the local player's press and drag handlers
    /// write it, in screen pixels.
    /// </summary>
    public static Vector2 curPosition;
    public Vector2 startPosition;
    public float curPuckPullForce;

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        // The team is set before the effects call so that myTeam already holds the value passed to
        // it.
        SetMyTeam(GameManager.MyTeam);
        TeamSpecificEffects.instance.SetTeamSpecificEffects(myTeam);
    }

    void SetMyTeam(Team team)
    {
        if (isServer)
            setMyTeam(team);
        else
        {
            // The client sends the team to the server and also applies it locally, so GameManager
            // hears about the team at once instead of after the SyncVar update.
            CmdSetTeam(team);
            setMyTeam(team);
        }
    }

    void setMyTeam(Team team)
    {
        myTeam = team;
        if (GameManager.instance != null)
            GameManager.instance.OnMatchPlayerTeamAssigned(team);
    }

    [Command]
    void CmdSetTeam(Team team)
    {
        setMyTeam(team);
        Logger.Log($"Client {netId} set team to {team}");
    }

    /////////////////////   Sending Emote    /////////////////////

    #region SendingEmote

    public void SendTextEmote(string txtName)
    {
        if (isServer)
        {
            // The server shows the emote itself and broadcasts it; a client instead routes the
            // request through the Command below.
            RpcSendTextEmote(txtName);
            ShowTextEmote(txtName);
        }
        else
            CmdSendTextEmote(txtName);
    }

    [Command]
    void CmdSendTextEmote(string txtName)
    {
        RpcSendTextEmote(txtName);
        ShowTextEmote(txtName);
        Logger.Log($"Client {netId} sent text emote {txtName}");
    }

    [ClientRpc]
    void RpcSendTextEmote(string txtName)
    {
        ShowTextEmote(txtName);
    }

    void ShowTextEmote(string txtName)
    {
        GameCanvas.instance.ShowTextEmote(txtName, myTeam);
    }

    public void SendEmojiEmote(int id)
    {
        if (isServer)
        {
            RpcSendEmojiEmote(id);
            ShowEmojiEmote(id);
        }
        else
            CmdSendEmojiEmote(id);
    }

    [Command]
    void CmdSendEmojiEmote(int id)
    {
        RpcSendEmojiEmote(id);
        ShowEmojiEmote(id);
        Logger.Log($"Client {netId} sent emoji emote {id}");
    }

    [ClientRpc]
    void RpcSendEmojiEmote(int id)
    {
        ShowEmojiEmote(id);
    }

    void ShowEmojiEmote(int id)
    {
        GameCanvas.instance.ShowEmojiEmote(id, myTeam);
    }

    #endregion

    /////////////////////////////////////////////////////////////////////////

    /////////////////////////////   Gameplay    /////////////////////////////

    #region Gameplay

    void Start()
    {
        // Only the owned instance becomes localPlayer and adds input handlers, so remote players'
        // objects never react to this device's pointer.
        if (isLocalPlayer)
        {
            localPlayer = this;
            SetupInputPanel();
        }
    }

    void OnDestroy()
    {
        // Cleared only when this object is the registered one, so destroying a remote player
        // leaves localPlayer intact.
        if (localPlayer == this)
            localPlayer = null;
    }

    void SetupInputPanel()
    {
        // Each of the three entries is added to the shared panel's trigger list; Start runs once
        // per object, so one set of handlers is added per local player.
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener(OnPointerDown);
        GameCanvas.instance.gameInputPanel.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener(OnPointerUp);
        GameCanvas.instance.gameInputPanel.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Drag;
        entry.callback.AddListener(OnDrag);
        GameCanvas.instance.gameInputPanel.triggers.Add(entry);
    }

    void OnPointerDown(BaseEventData eventData)
    {
        //Return if selected team is not this team
        if (GameManager.instance.SelectedTeam != myTeam)
            return;
        // Presses are ignored while GameManager reports m_isMoving.
        if (GameManager.instance.m_isMoving)
            return;
        Vector2 position = (eventData as PointerEventData).position;
        // Depth is set to the near clip plane; the z part is dropped when worldPosition is passed
        // to the Command as a Vector2.
        Vector3 worldPosition = Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, Camera.main.nearClipPlane));
        curPosition = position;
        // The closest puck is chosen locally for immediate feedback, and the server repeats the
        // choice from the same position.
        GameManager.SelectedPuck = GameManager.instance.GetClosestPuck(worldPosition);
        CmdOnPointerDown(worldPosition);
    }

    [Command]
    void CmdOnPointerDown(Vector2 position)
    {
        //Return if selected team is not this team
        if (GameManager.instance.SelectedTeam != myTeam)
            return;

        // The team check and the puck choice are repeated here because this runs on the server,
        // against the server's SelectedTeam.
        Puck puck = GameManager.instance.GetClosestPuck(position);
        GameManager.SelectedPuck = puck;
        RpcOnPointerDown(puck.gameObject);
    }

    [ClientRpc]
    void RpcOnPointerDown(GameObject puckGo)
    {
        if (puckGo == null)
            return;
        //If this is not local player, no need to do anything, local selected puck var already handled in underlying method
        if (!isLocalPlayer)
            return;

        Puck puck = puckGo.GetComponent<Puck>();
        //Double check for selected puck. If for some super rare case our local selected puck is not what server chose, set it to the correct value
        if (puck != GameManager.SelectedPuck)
        {
            Debug.LogError("Selected puck changed on client, This cant happen. Resetting to servers choice", gameObject);
        }
        // Assigned even after a mismatch, so the local selection always ends up matching the
        // server's.
        GameManager.SelectedPuck = puck;
    }

    void OnDrag(BaseEventData eventData)
    {
        PointerEventData pData = eventData as PointerEventData;
        curPosition = pData.position;
        if (GameManager.SelectedPuck != null)
            curPuckPullForce = GameManager.SelectedPuck.lineEnd.magnitude;
    }

    void OnPointerUp(BaseEventData eventData)
    {
        if (GameManager.SelectedPuck == null)
            return;
        //Return if selected team is not this team
        if (GameManager.instance.SelectedTeam != myTeam)
            return;

        // lineEnd is the shot vector; it goes to the server as a Vector2, dropping z.
        Vector3 direction = GameManager.SelectedPuck.lineEnd;

        CmdOnPointerUp(direction);
        // The camera stretch is released locally right after sending, whatever the server then
        // decides.
        CameraEffects.instance.ReleaseStretchFactor();
    }

    [Command]
    void CmdOnPointerUp(Vector2 direction)
    {
        //Return if selected team is not this team
        if (GameManager.instance.SelectedTeam != myTeam)
            return;

        Debug.Log("Pointer up");
        // The server applies the shot through GameManager only after its own team check passes.
        GameManager.instance.OnPointerUp(direction);
        RpcOnPointerUp();
    }

    [ClientRpc]
    void RpcOnPointerUp()
    {

    }

    #endregion

    /////////////////////////////////////////////////////////////////////////

    /////////////////////////////   Game Over Requests    /////////////////////////////

    #region Game Over Requests

    public void RequestRematch()
    {
        if (isServer)
        {
            GameOverCanvas.instance.OnRematchRequested();
            RpcRequestRematch();
        }
        else
            CmdRequestRematch();
    }

    [Command]
    void CmdRequestRematch()
    {
        Logger.Log("Rematch requested");
        // A dedicated server has no game-over screen to update, so only a host updates its own
        // canvas here.
        if (!isServerOnly)
            GameOverCanvas.instance.OnRematchRequested();
        RpcRequestRematch();
    }

    [ClientRpc]
    void RpcRequestRematch()
    {
        GameOverCanvas.instance.OnRematchRequested();
    }

    public void AcceptRematch(float betRc)
    {
        if (isServer)
        {
            OnRematchAccepted(betRc);
            RpcAcceptRematch(betRc);
        }
        else
            CmdAcceptRematch(betRc);
    }

    [Command]
    void CmdAcceptRematch(float betRc)
    {
        OnRematchAccepted(betRc);
        RpcAcceptRematch(betRc);
    }

    [ClientRpc]
    void RpcAcceptRematch(float betRc)
    {
        OnRematchAccepted(betRc);
    }

    void OnRematchAccepted(float betRc)
    {
        // A zero bet cancels the rematch; any other value starts it, for example 2.5 shows the
        // start screen and on the server calls StartMatch(2.5).
        if (betRc == 0)
        {
            GameOverCanvas.instance.OnRematchCancelled();
        }
        else
        {
            GameOverCanvas.instance.OnRematchStarted();
            // Both the server-side call and the RPC reach this method, so only the server starts
            // the match.
            if (isServer)
                GameManager.instance.StartMatch(betRc);
        }
    }

    #endregion
}
