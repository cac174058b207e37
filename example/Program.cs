/*
 * Builds a fixed scene out of the stub engine's GameObjects, wiring a MediumRing on the player box
 * to its screens, labels, sounds and track generator, then drives it one text command at a time.
 * Run turns a command into the stub Input's mouse or finger state, steps the Engine for one frame
 * or for a number of 1/30 s frames, and returns State's one-line report. Build must run before Run
 * or State, since both read the ring it stores. Calling Build again resets the engine and replaces
 * that ring, while PlayerPrefs stay on disk.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds the scene in code, turns each command from standard input into input and
/// frames, and prints what the screen shows.
/// </summary>
public static class Program
{
    static MediumRing ring;
    /// <summary>
    /// Only Main sets this; a caller that uses Build and Run directly keeps it false, so frames run
    /// back to back with no sleep.
    /// </summary>
    static bool paced;

    /// <summary>
    /// Frames run in real time here, so that NetCheck's request can be answered while they run.
    /// </summary>
    static void Main()
    {
        paced = true;
        Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Run(line));
        }
    }

    public static MediumRing Build()
    {
        Engine.Reset();
        GameObject cam = new GameObject("camera");
        cam.AddComponent<Camera>();
        // With the stub camera's projection this puts world z 20 at screen x 400 and world y 4 at
        // screen y 300, so the ring at the origin shows at (400 + 10·(0 − 20), 300 + 10·(0 − 4)) =
        // (200, 260).
        cam.transform.position = new Vector3(30, 4, 20);
        GameObject roll = Box("roll", "roll", new Vector3(0.5f, 1, 6));
        // The roll's box spans z 16.5 to 22.5 and y −1.9 to −0.9; the generator copies it further
        // along z.
        roll.transform.position = new Vector3(0, -1.4f, 19.5f);
        GameObject player = Box("ring", "Player", new Vector3(1, 1, 1));
        player.AddComponent<AudioSource>();
        ring = player.AddComponent<MediumRing>();
        ring.wire = new GameObject("wire");
        generator track = new GameObject("generator").AddComponent<generator>();
        track.ring = player;
        track.roll = roll;
        ring.timer = new GameObject("timer");
        ring.timer.AddComponent<timer1>();
        ring.over = Hidden("over");
        ring.hand = Hidden("hand");
        ring.life = new GameObject("life");
        ring.life.AddComponent<Animator>();
        ring.happy = Hidden("happy");
        ring.sad = Hidden("sad");
        ring.retry = Hidden("retry");
        ring.particle = Hidden("particle");
        ring.go = Hidden("go");
        ring.stars = Hidden("stars");
        ring.inGameMenuStars = Enumerable.Range(1, 3).Select(i => Hidden("star" + i)).ToArray();
        foreach (GameObject star in ring.inGameMenuStars)
        {
            star.AddComponent<Animator>();
        }
        ring.life_no = Label("life_no");
        ring.strScore = Label("strScore");
        ring.Beep_Sound = new AudioClip { name = "beep" };
        ring.target_Sound = new AudioClip { name = "target" };
        new GameObject("net").AddComponent<NetCheck>();
        return ring;
    }

    static GameObject Box(string name, string tag, Vector3 size)
    {
        GameObject box = new GameObject(name) { tag = tag };
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static GameObject Hidden(string name)
    {
        GameObject hidden = new GameObject(name);
        hidden.SetActive(false);
        return hidden;
    }

    static Text Label(string name)
    {
        Text label = new GameObject(name).AddComponent<Text>();
        label.text = "0";
        return label;
    }

    /// <summary>
    /// down X Y, move X Y, up, touch X Y and lift each run one frame; wait S runs S seconds of
    /// frames. Returns the line that tells what the screen shows.
    /// </summary>
    public static string Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Every word after the first must parse as an invariant-culture float, else float.Parse
        // throws before any frame runs.
        float[] numbers = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        // The pointer moves only when exactly two numbers follow, so up, lift and wait keep the
        // last position.
        if (numbers.Length == 2)
        {
            Input.mousePosition = new Vector3(numbers[0], numbers[1], 0);
        }
        int frames = 1;
        // An empty line gives null here and falls to the usage message without running a frame.
        switch (words.FirstOrDefault())
        {
            case "down":
            case "move":
                Input.mouseButton = true;
                break;
            case "up":
                Input.mouseButton = false;
                break;
            case "touch":
                Input.finger = true;
                break;
            case "lift":
                Input.finger = false;
                break;
            case "wait":
                // Seconds become frames at 30 a second, rounded: wait 0.2 gives 6 frames, and wait
                // 0 gives none and just reports.
                frames = (int)Math.Round(numbers[0] * 30);
                break;
            default:
                return "commands: down X Y, move X Y, up, touch X Y, lift, wait S";
        }
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
            if (paced)
            {
                // Integer division makes this 33 ms, so paced frames run slightly faster than real
                // time.
                Thread.Sleep(1000 / 30);
            }
        }
        return State();
    }

    static string State()
    {
        Vector3 p = ring.transform.position;
        Vector3 at = Camera.main.WorldToScreenPoint(p);
        GameObject[] screens = { ring.over, ring.timer, ring.hand, ring.happy, ring.sad, ring.retry, ring.particle, ring.go, ring.stars };
        // Names of the active screens, sorted and comma-joined; empty when none is shown.
        string shown = string.Join(",", screens.Where(o => o.activeSelf).Select(o => o.name).OrderBy(n => n));
        // Invariant formatting keeps a dot as the decimal mark whatever the machine's culture.
        return FormattableString.Invariant($"t={Time.time:0.00} ring=({p.x:0.00},{p.y:0.00},{p.z:0.00}) at=({at.x:0.0},{at.y:0.0}) ")
            + FormattableString.Invariant($"lives={ring.life_no.text} score={ring.strScore.text} stars={ring.inGameMenuStars.Count(s => s.activeSelf)} ")
            + FormattableString.Invariant($"minutes={timer1.minutes} zpos={generator.zpos:0.00} shown={shown} ")
            + FormattableString.Invariant($"scoreM={PlayerPrefs.GetInt("scoreM")} timeM={PlayerPrefs.GetInt("timeM")} adstart={NetCheck.adstart}");
    }
}
