// The start: builds the match scene in code, as a scene file would, hosts the local player (Red) and the
// remote opponent (Blue) as Mirror would, then runs a player's commands from standard input.
// Usage: Example [--me NAME ID WINS LOSSES] [--opp NAME ID WINS LOSSES] [--api URL --match ID --secret S]
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Match
{
    /// <summary>
    /// Seconds per simulated frame; each acting command advances one, and wait splits its seconds
    /// into them.
    /// </summary>
    const float Frame = 0.02f;
    const string Usage = "Commands: down X Y | drag X Y | up | opp shoot X Y DX DY | text NAME | emoji N | ball red|blue | puck N red|blue | puckout N red|blue | click rematch|leave|confirm|cancel | bet V | wait S | show";
    public NetPlayer local;
    public NetPlayer opponent;
    public Goal redGoal;
    public Goal blueGoal;

    /// <summary>
    /// Build comes first so the opponent joins a scene that has already woken; the loop ends once
    /// standard input closes and ReadLine gives null.
    /// </summary>
    public static void Main(string[] args)
    {
        Match match = Build(args);
        match.JoinOpponent();
        Console.WriteLine(Usage);
        for (string line; (line = Console.ReadLine()) != null;)
            match.Run(line);
    }

    // The match scene with the local player joined; the tests build theirs with it too.
    public static Match Build(string[] args)
    {
        // IndexOf gives -1 for an absent flag, so at falls below offset and the default is used,
        // as it is when the value would lie past the end. With args --me Ann 7, Arg("--me", 2,
        // "0") gives "7".
        string Arg(string flag, int offset, string otherwise)
        {
            int at = Array.IndexOf(args, flag) + offset;
            return at >= offset && at < args.Length ? args[at] : otherwise;
        }
        // int.Parse throws on a non-numeric id or count, which stops the program before any
        // command runs.
        MatchmadePlayer Player(string flag, string name) => new MatchmadePlayer
        {
            Name = Arg(flag, 1, name),
            UserId = int.Parse(Arg(flag, 2, "0")),
            l10_wins = int.Parse(Arg(flag, 3, "0")),
            l10_losses = int.Parse(Arg(flag, 4, "0"))
        };

        // Drops the objects and coroutines of an earlier build so Build can run again; static
        // fields survive this and are set again below.
        Engine.Clear();
        LevelLoadManager.myPlayer = Player("--me", "Me");
        LevelLoadManager.opponentPlayer = Player("--opp", "Opponent");
        GameManager.DedicatedInternalApiBase = Arg("--api", 1, null);
        GameManager.DedicatedMatchId = int.Parse(Arg("--match", 1, "0"));
        GameManager.DedicatedServerSecret = Arg("--secret", 1, null);
        GameManager.MyTeam = Team.Red;
        GameManager.SelectedPuck = null;

        // Created first, because Camera.main finds it by this tag and CameraEffects reads its
        // orthographicSize while waking.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        Puck[] pucks = new Puck[6];
        for (int i = 0; i < pucks.Length; i++)
        {
            // Pucks 0 to 2 are Red at x -4 and 3 to 5 Blue at x 4, each column at y -2, 0 and 2,
            // so puck 4 sits at (4, 0).
            Team team = i < 3 ? Team.Red : Team.Blue;
            pucks[i] = Spawn<Puck>("puck" + i, p =>
            {
                p.team = team;
                Body(p, "Puck", new Vector3(team == Team.Red ? -4 : 4, 2 * (i % 3) - 2));
            });
        }
        Ball ball = Spawn<Ball>("ball", b => Body(b, "Player", new Vector3(0, 0)));
        Match match = new Match
        {
            redGoal = Spawn<Goal>("redGoal", g => g.transform.position = new Vector3(-8, 0)),
            blueGoal = Spawn<Goal>("blueGoal", g =>
            {
                g.team = Team.Blue;
                g.transform.position = new Vector3(8, 0);
            })
        };
        // Given in setup because GameManager.Awake reads pucks and ball to record every body's
        // start position as soon as Spawn activates the object.
        Spawn<GameManager>("GameManager", g =>
        {
            g.pucks = pucks;
            g.ball = ball;
        });
        // Four sprites, so emoji takes 0 to 3. The bubbles that Spawn fills in are new, active
        // objects, hence the two lines that hide them.
        GameCanvas gameCanvas = Spawn<GameCanvas>("GameCanvas", c => c.emojis = Enumerable.Range(0, 4).Select(i => new Sprite { name = "emoji" + i }).ToArray());
        gameCanvas.redBubble.SetActive(false);
        gameCanvas.blueBubble.SetActive(false);
        Spawn<TeamSpecificEffects>("TeamSpecificEffects");
        Spawn<CameraEffects>("CameraEffects");
        Spawn<LevelLoadManager>("LevelLoadManager");
        Spawn<GameOverCanvas>("GameOverCanvas", c =>
        {
            c.gameObject.AddComponent<CanvasGroup>();
            c.countdownTxt = Spawn<TMP_Text>("countdownTxt", t => t.text = "Returning to menu in {t}");
            // Added after the text, since TextColorFlash.Awake runs at once on this active object
            // and reads the TMP_Text colour.
            c.countdownTxt.gameObject.AddComponent<TextColorFlash>();
        });

        match.local = Spawn<NetPlayer>("LocalPlayer", p =>
        {
            p.isLocalPlayer = true;
            p.netId = 1;
        });
        // Engine.Advance never calls OnStartLocalPlayer, so it is called here once the object has
        // woken with the flags set above.
        match.local.OnStartLocalPlayer();
        Engine.Advance(Frame);
        return match;
    }

    // The remote opponent's player spawns on the host, and its client's CmdSetTeam arrives.
    public void JoinOpponent()
    {
        opponent = Spawn<NetPlayer>("OpponentPlayer", p => p.netId = 2);
        // SendMessage finds CmdSetTeam whatever its visibility and runs it at once with Team.Blue,
        // as a Command runs on a host.
        opponent.gameObject.SendMessage("CmdSetTeam", Team.Blue);
        Engine.Advance(Frame);
    }

    // As a scene file would: each public reference that setup left empty gets a new object named after
    // the field (an array gets one), then the object wakes. Everything networked is on the host.
    static T Spawn<T>(string name, Action<T> setup = null) where T : Component
    {
        // The object stays inactive until the end, so Awake runs only after setup and the filling
        // and sees their values; isServer is set before setup for the same reason.
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        if (component is NetworkBehaviour networked)
            networked.isServer = true;
        setup?.Invoke(component);
        // Value-type fields are never null and a null string matches no branch, so only empty
        // Sprite, GameObject and Component fields, or arrays of them, get filled; a field already
        // set, like GameManager.pucks, is kept.
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            if (field.GetValue(component) != null)
                continue;
            object value = type == typeof(Sprite) ? new Sprite { name = field.Name }
                : type == typeof(GameObject) ? new GameObject(field.Name)
                : typeof(Component).IsAssignableFrom(type) ? new GameObject(field.Name).AddComponent(type)
                : null;
            // An array gets one element: TeamSpecificEffects.redObjects becomes a GameObject[1]
            // holding an object named redObjects.
            if (value != null && field.FieldType.IsArray)
            {
                Array array = Array.CreateInstance(type, 1);
                array.SetValue(value, 0);
                value = array;
            }
            field.SetValue(component, value);
        }
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// Each frame divides velocity by 1 + 1.5 × 0.02 = 1.03, so a speed of 6 drops below
    /// GameManager's 0.05 after about 162 frames. The Collider2D is what the ball and puck commands
    /// hand to the goals.
    /// </summary>
    static void Body(Component component, string tag, Vector3 position)
    {
        component.gameObject.tag = tag;
        component.transform.position = position;
        component.gameObject.AddComponent<Collider2D>();
        component.gameObject.AddComponent<Rigidbody2D>().drag = 1.5f;
    }

    // Runs one command, then one frame; wait runs its seconds of frames instead.
    public void Run(string line)
    {
        // Extra spaces are dropped, and a blank line gives no first word, so it returns without
        // running a frame.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Invariant culture, so 1.5 parses alike in every locale; a missing word throws and is
        // caught below.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        Goal GoalOf(int i) => words[i] == "red" ? redGoal : words[i] == "blue" ? blueGoal : throw new ArgumentException("red or blue?");
        PointerEventData Pointer() => new PointerEventData { position = new Vector2(Number(1), Number(2)) };
        Collider2D PuckCollider() => GameManager.instance.pucks[int.Parse(words[1])].GetComponent<Collider2D>();
        EventTrigger input = GameCanvas.instance.gameInputPanel;
        GameOverCanvas screen = GameOverCanvas.instance;
        try
        {
            switch (words.FirstOrDefault())
            {
                case null:
                    return;
                case "down":
                    input.OnPointerDown(Pointer());
                    break;
                case "drag":
                    input.OnDrag(Pointer());
                    break;
                case "up":
                    // up takes no position of its own: it releases at NetPlayer.curPosition.
                    input.OnPointerUp(new PointerEventData { position = NetPlayer.curPosition });
                    break;
                case "opp":
                    // The word after opp is not checked; the next four numbers are the press and
                    // the release, both sent within one frame.
                    opponent.gameObject.SendMessage("CmdOnPointerDown", new Vector2(Number(2), Number(3)));
                    opponent.gameObject.SendMessage("CmdOnPointerUp", new Vector2(Number(4), Number(5)));
                    break;
                case "text":
                    local.SendTextEmote(words[1]);
                    break;
                case "emoji":
                    local.SendEmojiEmote(int.Parse(words[1]));
                    break;
                case "ball":
                    GoalOf(1).gameObject.SendMessage("OnTriggerEnter2D", GameManager.instance.ball.GetComponent<Collider2D>());
                    break;
                case "puck":
                    GoalOf(2).gameObject.SendMessage("OnTriggerEnter2D", PuckCollider());
                    break;
                case "puckout":
                    GoalOf(2).gameObject.SendMessage("OnTriggerExit2D", PuckCollider());
                    break;
                case "click":
                    Button button = words[1] switch
                    {
                        "rematch" => screen.btnRematch,
                        "leave" => screen.btnLeave,
                        "confirm" => screen.btnConfirmBet,
                        "cancel" => screen.btnCancelBet,
                        _ => throw new ArgumentException("click rematch|leave|confirm|cancel")
                    };
                    button.OnPointerClick(null);
                    break;
                case "bet":
                    screen.betSlider.value = Number(1);
                    break;
                case "wait":
                    // Runs round(S / 0.02) frames, at least one, so wait 1 runs 50; it returns so
                    // no extra frame follows.
                    Engine.Advance(Number(1), Frame);
                    return;
                // show and unknown commands return before the frame, so they leave the game's time
                // where it was.
                case "show":
                    Show();
                    return;
                default:
                    Console.WriteLine(Usage);
                    return;
            }
            // The frame after each acting command lets Update, the bodies and the coroutines
            // respond to it.
            Engine.Advance(Frame);
        }
        catch (Exception e)
        {
            // A failed command is reported and its frame skipped, and the loop reads on;
            // exceptions in Start, Update or coroutines are logged inside Engine.Advance instead.
            Console.WriteLine("Error: " + e.Message);
        }
    }

    void Show()
    {
        GameManager game = GameManager.instance;
        Console.WriteLine($"Red {game.redScore} - Blue {game.blueScore}, {game.SelectedTeam} to play{(game.m_isMoving ? ", moving" : "")}, camera size {Camera.main.orthographicSize:F2}");
        Console.WriteLine(string.Join(", ", game.pucks.Select(p => $"{p.name} {p.team} {(Vector2)p.transform.position}")) + $", ball {(Vector2)game.ball.transform.position}");
        foreach (MonoBehaviour shown in new MonoBehaviour[] { GameCanvas.instance, GameOverCanvas.instance })
        {
            // Each public field holding a GameObject or a Component is listed by its object's name
            // and state; other fields, the sprite array among them, map to null and drop out.
            var parts = shown.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(field => field.GetValue(shown))
                .Select(value => value as GameObject ?? (value as Component)?.gameObject)
                .Where(go => go != null)
                .Select(go => go.name + Describe(go));
            Console.WriteLine($"{shown.name}{Describe(shown.gameObject)}: {string.Join("; ", parts)}");
        }
    }

    static string Describe(GameObject go)
    {
        // Only the object's own active flag counts: an inactive text object showing hi describes
        // as (off) "hi".
        string state = go.activeSelf ? "" : " (off)";
        if (go.GetComponent<TMP_Text>() is TMP_Text text)
            state += $" \"{text.text}\"";
        if (go.GetComponent<CanvasGroup>() is CanvasGroup group)
            state += $" alpha {group.alpha:F2}";
        if (go.GetComponent<Slider>() is Slider slider)
            state += $" {slider.value}/{slider.maxValue}";
        return state;
    }
}
