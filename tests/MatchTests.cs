/*
 * Runs whole two-player matches by feeding command strings to Match.Run, then checks the scene's
 * singletons (GameManager, GameCanvas, GameOverCanvas) and the text captured from the console. The
 * constructor sends Console output into a StringWriter, starts the Backend listener on a free
 * loopback port with balances for users 1 and 2, builds the match from command-line style
 * arguments and joins the opponent. Each test starts from that state, and Dispose stops the
 * listener. Printed counts exact occurrences in the captured output, so request logs can be
 * asserted to appear exactly once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays on the scene that the start builds, both players joined, against the backend stand-in.
public class MatchTests : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly HttpListener backend;
    readonly string[] args;
    readonly Match match;
    GameOverCanvas Screen => GameOverCanvas.instance;
    GameManager Game => GameManager.instance;

    public MatchTests()
    {
        Console.SetOut(output);
        // Binding port 0 lets the OS pick a free port, and stopping the probe frees it so the
        // backend can bind it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        backend = Backend.Start(port, "s3cret", new Dictionary<int, float> { [1] = 1500.5f, [2] = 2000f });
        // Each player is a name, a user id and the two numbers shown as its L10 record (7-3, 4-6);
        // match id 42 appears in every PATCH path.
        args = new[] { "--me", "Alice", "1", "7", "3", "--opp", "Bob", "2", "4", "6", "--api", $"http://localhost:{port}/", "--match", "42", "--secret", "s3cret" };
        match = Match.Build(args);
        match.JoinOpponent();
    }

    public void Dispose() => backend.Stop();

    void Run(params string[] commands) => Array.ForEach(commands, match.Run);

    /// <summary>
    /// Regex.Escape keeps the braces, quotes and slashes of a logged request literal, so the count
    /// is of the exact text in all output so far.
    /// </summary>
    int Printed(string text) => Regex.Matches(output.ToString(), Regex.Escape(text)).Count;

    /// <summary>
    /// The 1.1 s waits let each goal land after the kickoff; a ball in Blue's goal scores for Red,
    /// so this ends 3-1 to Red, and end lets a caller stop inside the game-over intro.
    /// </summary>
    void RedWins(string end = "wait 2") => Run("ball blue", "wait 1.1", "ball red", "wait 1.1", "ball blue", "wait 1.1", "ball blue", end);

    [Fact]
    public void JoiningTakesTheTeamsAndStartsTheMatchOnceBothAreIn()
    {
        // Clearing the output means only this second build's join is counted below.
        output.GetStringBuilder().Clear();
        // The asserts rely on this build replacing the scene's instances, since the fixture's
        // match was already joined and accepting goals.
        Match joining = Match.Build(args);
        Assert.Equal(Team.Red, joining.local.myTeam);
        Assert.True(TeamSpecificEffects.instance.redObjects[0].activeSelf);
        Assert.False(TeamSpecificEffects.instance.blueObjects[0].activeSelf);
        Assert.Equal(3, GameCanvas.instance.gameInputPanel.triggers.Count);
        Assert.False(GameManager.instance.CanProcessGoal);

        joining.JoinOpponent();
        Assert.Equal(Team.Blue, joining.opponent.myTeam);
        Assert.True(GameManager.instance.CanProcessGoal);
        // bet_rc is 0 on a first start; a confirmed rematch sends the chosen bet instead.
        Assert.Equal(1, Printed("PATCH /internal/match/42 {\"status\":\"in_progress\",\"bet_rc\":0} -> 200"));
    }

    [Fact]
    public void EmotesShowInTheSendersBubbleUntilTheDelay()
    {
        GameCanvas canvas = GameCanvas.instance;
        Run("text GG");
        // Index 2 must give the sprite named emoji2, and an emoji hides the bubble's text object.
        match.opponent.gameObject.SendMessage("CmdSendEmojiEmote", 2);
        Assert.Equal("GG", canvas.redBubbleText.text);
        Assert.Equal("emoji2", canvas.blueBubbleEmoji.sprite.name);
        Assert.True(canvas.redBubble.activeSelf && canvas.redBubbleText.gameObject.activeSelf);
        Assert.True(canvas.blueBubble.activeSelf && !canvas.blueBubbleText.gameObject.activeSelf);
        Run("wait 2.1");
        Assert.False(canvas.redBubble.activeSelf || canvas.blueBubble.activeSelf);
    }

    [Fact]
    public void AShotGoesTheWayItWasAimedAndPassesTheTurn()
    {
        Puck puck = Game.pucks[1];
        // Dragging left along one row aims the puck toward +x, opposite the drag, with no vertical
        // part.
        Run("down 528 540", "drag 420 540");
        Assert.Same(puck, GameManager.SelectedPuck);
        // The camera zooms out past 5 while aiming and returns to 5 on release.
        Assert.True(Camera.main.orthographicSize > 5);
        Assert.True(puck.lineEnd.x > 0 && puck.lineEnd.y == 0);
        Run("up");
        Assert.Equal(5, Camera.main.orthographicSize);
        Assert.True(Game.m_isMoving);
        Run("wait 10");
        Assert.Equal(Team.Blue, Game.SelectedTeam);
        Vector3 stopped = puck.transform.position;
        Assert.True(stopped.x > 0 && stopped.y == 0);

        // Red's pointer in Blue's turn changes nothing
        Run("down 1500 540", "drag 1400 540", "up", "wait 1");
        Assert.Null(GameManager.SelectedPuck);
        Assert.Equal(stopped, puck.transform.position);
        Assert.Equal(5, Camera.main.orthographicSize);
    }

    [Fact]
    public void AGoalScoresOnceForTheOtherTeamThenKicksOff()
    {
        // The second ball straight after the first is ignored, since goals are not processed until
        // the kickoff.
        Run("down 528 540", "drag 420 540", "up", "wait 0.2", "ball blue", "ball blue");
        Assert.Equal((1, 0), (Game.redScore, Game.blueScore));
        Run("wait 1");
        // After the kickoff the shot puck is back at its start (-4, 0) and at rest.
        Assert.Equal(new Vector3(-4, 0), Game.pucks[1].transform.position);
        Assert.Equal(Vector2.zero, Game.pucks[1].GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(Team.Blue, Game.SelectedTeam);
        Run("ball blue");
        Assert.Equal(2, Game.redScore);
    }

    [Fact]
    public void APuckLeftInAGoalGoesBackUnlessItLeavesFirst()
    {
        Puck puck = Game.pucks[1];
        // puckout cancels the first entry, so after 0.6 s the puck simply lies where it drifted;
        // that point is where the second, uncancelled entry happens.
        Run("down 528 540", "drag 420 540", "up", "wait 0.1", "puck 1 blue", "puckout 1 blue", "wait 0.6");
        Vector3 entered = puck.transform.position;
        Assert.True(entered.x > -3);
        Run("puck 1 blue", "wait 0.3");
        // At 0.3 s the puck is still moving, yet by 0.6 s it has been put back at its entry point
        // and stopped.
        Assert.NotEqual(entered, puck.transform.position);
        Run("wait 0.3");
        Assert.Equal(entered, puck.transform.position);
        Assert.Equal(Vector2.zero, puck.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void TheThirdGoalShowsTheGameOverScreenAndReportsTheWinner()
    {
        RedWins();
        Assert.Equal(1, Screen.GetComponent<CanvasGroup>().alpha, 3);
        // Joining the texts pins their formats: L10 as wins-losses after two spaces, the RC reward
        // with one decimal, the countdown in whole seconds.
        Assert.Equal("Alice L10  7-3 Bob L10  4-6 +8.2 RC +100 CC Returning to menu in 14", string.Join(" ", Screen.p1_name.text,
            Screen.p1_l10.text, Screen.p2_name.text, Screen.p2_l10.text, Screen.txtRewardRC.text, Screen.txtRewardCC.text, Screen.countdownTxt.text));
        Assert.True(Screen.p1_winner.gameObject.activeSelf && !Screen.p2_winner.gameObject.activeSelf);
        Assert.True(Screen.p1_red.activeSelf && Screen.p2_blue.activeSelf && !Screen.p1_blue.activeSelf);
        Assert.Same(Screen.redIcon, Screen.p1_icon.sprite);
        Assert.Equal(1, Printed("PATCH /internal/match/42/winner {\"winner_team\":\"Red\",\"red_score\":3,\"blue_score\":1} -> 200"));
        // The api base's trailing slash and the appended path give a single slash before internal.
        Assert.Equal("http://h/internal/match/42", DedicatedMatchInternalApi.BuildRequest("http://h/", 42, "s", "{}").url);
    }

    [Fact]
    public void BalancesAreFetchedAndAnUnknownPlayerKeepsItsLastOne()
    {
        // User 9 has no backend balance, so the opponent keeps its rc of 5, while user 1's 1500.5
        // shows with a thousands separator and two decimals.
        LevelLoadManager.opponentPlayer.UserId = 9;
        LevelLoadManager.opponentPlayer.rc = 5;
        RedWins();
        Assert.Equal("1,500.50 5.00", Screen.txtMyRCBalance.text + " " + Screen.txtOpponentRCBalance.text);
    }

    [Fact]
    public void TheLoserGetsNoBetPanelAndLeavesByButtonOrCountdown()
    {
        // A wrong secret makes the backend answer 401; the failure is printed once and the match
        // goes on.
        GameManager.DedicatedServerSecret = "wrong";
        // Blue wins 3-0 here, so the local Red player is the loser.
        Run("ball red", "wait 1.1", "ball red", "wait 1.1", "ball red", "wait 2");
        Assert.Equal(1, Printed("Dedicated match PATCH failed: 401"));
        Assert.False(Screen.btnRematch.interactable);
        // Calling the handler past the disabled button still opens no panel.
        Screen.OnRematchRequested();
        Run("wait 0.5", "click leave");
        Assert.Equal(0, Screen.rematchPanel.alpha);
        Assert.Equal(1, Printed("Loading scene MainMenu"));
        // The countdown keeps running after leaving by button and loads the menu a second time.
        Run("wait 15");
        Assert.Equal(2, Printed("Loading scene MainMenu"));
    }

    [Fact]
    public void TheWinnersRematchOpensTheBetPanelAndCancelLetsTheCountdownGoOn()
    {
        RedWins();
        // The slider's maximum is the player's balance, and 1234.7 is shown as 1,234, without
        // decimals.
        Run("click rematch", "wait 0.5", "bet 1234.7");
        Assert.Equal(1, Screen.rematchPanel.alpha, 3);
        Assert.Equal(1500.5f, Screen.betSlider.maxValue);
        Assert.Equal("1,234", Screen.txtSelectedBet.text);
        Assert.False(Screen.btnLeave.interactable);
        // The countdown is paused while the panel is open.
        string paused = Screen.countdownTxt.text;
        Run("wait 2");
        Assert.Equal(paused, Screen.countdownTxt.text);

        Run("click cancel", "wait 0.6");
        Assert.Equal(0, Screen.rematchPanel.alpha, 3);
        Assert.True(Screen.btnLeave.interactable);
        string restarted = Screen.countdownTxt.text;
        Run("wait 2");
        // [^2..] takes the last two characters, the seconds, which must fall by exactly 2 over 2 s
        // once cancel resumes the countdown.
        Assert.Equal(int.Parse(restarted[^2..]) - 2, int.Parse(Screen.countdownTxt.text[^2..]));
    }

    [Fact]
    public void AConfirmedBetStartsTheMatchAgainWithThatBet()
    {
        RedWins();
        // wait 20 outlasts the game-over screen, so the rematch starts: screen hidden, scores
        // reset, goals accepted and bet_rc 250 sent.
        Run("click rematch", "wait 0.5", "bet 250", "click confirm", "wait 20");
        Assert.Equal(0, Screen.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0, Game.redScore);
        Assert.True(Game.CanProcessGoal);
        Assert.Equal(1, Printed("PATCH /internal/match/42 {\"status\":\"in_progress\",\"bet_rc\":250} -> 200"));

        // A rematch asked for in the next screen's intro holds the countdown back
        RedWins("wait 0.5");
        // Twenty seconds would outlast the countdown, yet the open panel keeps the menu from
        // loading.
        Run("click rematch", "wait 20");
        Assert.Equal(1, Screen.rematchPanel.alpha, 3);
        Assert.Equal(0, Printed("Loading scene MainMenu"));
    }
}
