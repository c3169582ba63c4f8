// The start: a console stand-in for the Unity player. It loads the Cover scene, runs frames,
// takes the player's touches as typed commands and shows the screen as text.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reads commands, one a line: click NAME, swipe up|down|left|right, key LETTER, wait SECONDS,
/// quit. After each it runs frames for a couple of seconds of game time and prints the screen.
/// </summary>
public class ConsolePlayer
{
    public const float SecondsAfterCommand = 2f;
    private TextWriter output;

    public ConsolePlayer(TextWriter output)
    {
        this.output = output;
        Engine.Output = line => output.WriteLine(line);
        Scenes.Register();
    }

    public static void Main(string[] args)
    {
        ConsolePlayer player = new ConsolePlayer(Console.Out);
        Console.Write(player.Boot());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim().Length > 0)
            {
                Console.Write(player.Command(line));
            }
        }
    }

    /// <summary>
    /// Loads the Cover scene as the Unity player does at launch, and returns the screen.
    /// </summary>
    public string Boot()
    {
        Engine.LoadScene("Cover");
        Run(2 * SecondsAfterCommand);
        return Screen();
    }

    /// <summary>
    /// Carries out one command, runs frames after it, and returns the screen.
    /// </summary>
    public string Command(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1] : "";
        float seconds = SecondsAfterCommand;
        switch (words[0])
        {
            case "click":
                Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == argument && b.enabled);
                if (button == null)
                {
                    return "no button " + argument + " can be clicked\n";
                }
                button.onClick.Invoke();
                break;
            case "swipe":
                if (!Swipe(argument))
                {
                    return "swipe takes up, down, left or right\n";
                }
                break;
            case "key":
                if (!Enum.TryParse(argument.ToUpperInvariant(), out KeyCode key))
                {
                    return "key takes a letter\n";
                }
                Engine.KeyDown = key;
                break;
            case "wait":
                if (!float.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                {
                    return "wait takes seconds\n";
                }
                break;
            default:
                return "commands: click NAME, swipe up|down|left|right, key LETTER, wait SECONDS, quit\n";
        }
        Run(seconds);
        return Screen();
    }

    /// <summary>
    /// A touch pressed at the middle of the screen in one frame and released 400 pixels away in
    /// the next.
    /// </summary>
    private bool Swipe(string direction)
    {
        Vector3 start = new Vector3(540, 960, 0);
        Vector3 end;
        switch (direction)
        {
            case "up": end = new Vector3(540, 1360, 0); break;
            case "down": end = new Vector3(540, 560, 0); break;
            case "left": end = new Vector3(140, 960, 0); break;
            case "right": end = new Vector3(940, 960, 0); break;
            default: return false;
        }
        Engine.MousePosition = start;
        Engine.MouseDown = true;
        Engine.Frame();
        Engine.MousePosition = end;
        Engine.MouseUp = true;
        return true;
    }

    private void Run(float seconds)
    {
        int frames = (int)Math.Ceiling(seconds / Time.deltaTime);
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// The scene's name, the board, the level list, every active text, the animators' states and
    /// the buttons that can be clicked.
    /// </summary>
    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("== " + Engine.ActiveScene + " ==");
        Tile[] tiles = UnityEngine.Object.FindObjectsOfType<Tile>().OrderBy(t => t.indRow).ThenBy(t => t.indCol).ToArray();
        for (int row = 0; row * 6 < tiles.Length; row++)
        {
            screen.AppendLine("board " + string.Concat(tiles.Skip(row * 6).Take(6).Select(t => t.Number.ToString().PadLeft(4))));
        }
        LevelButton[] levels = UnityEngine.Object.FindObjectsOfType<LevelButton>();
        if (levels.Length > 0)
        {
            // Each level: its number, C for its clear mark, G for its goal mark, x when locked.
            screen.AppendLine("levels " + string.Join(" ", levels.Select(l => l.Text.text + (l.ClearMark.enabled ? "C" : "") + (l.GoalMark.enabled ? "G" : "") + (l.Button.enabled ? "" : "x"))));
        }
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.transform.parent == null || t.transform.parent.GetComponent<LevelButton>() == null))
        {
            screen.AppendLine(text.name + ": " + text.text);
        }
        foreach (string label in Engine.GuiLabels)
        {
            screen.AppendLine("label: " + label);
        }
        foreach (Animator animator in UnityEngine.Object.FindObjectsOfType<Animator>().Where(a => a.GetComponent<Tile>() == null && !a.name.EndsWith("(Clone)")))
        {
            screen.AppendLine(animator.name + " [" + animator.CurrentState + "]");
        }
        screen.AppendLine("buttons: " + string.Join(" ", UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.enabled && b.GetComponent<LevelButton>() == null).Select(b => b.name)));
        return screen.ToString();
    }
}
