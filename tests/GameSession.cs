using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One launch of the game through the console player. Every static of the game and the engine
/// stand-in starts anew, as in a fresh process.
/// </summary>
public class GameSession
{
    public StringWriter Log = new StringWriter();
    public ConsolePlayer Player;
    public string Screen;

    public GameSession(Action beforeLaunch = null)
    {
        foreach (Assembly assembly in new[] { typeof(GameManager).Assembly, typeof(GameObject).Assembly })
        {
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.Name.StartsWith("<")))
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
                if (type.TypeInitializer != null)
                {
                    // A static constructor runs again only when called from code: reflection's
                    // Invoke leaves it be.
                    DynamicMethod rerun = new DynamicMethod("Rerun", null, Type.EmptyTypes, type.Module, true);
                    ILGenerator il = rerun.GetILGenerator();
                    il.Emit(OpCodes.Call, type.TypeInitializer);
                    il.Emit(OpCodes.Ret);
                    rerun.Invoke(null, null);
                }
            }
        }
        beforeLaunch?.Invoke();
        Player = new ConsolePlayer(Log);
        Screen = Player.Boot();
    }

    public string Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Screen = Player.Command(command);
        }
        return Screen;
    }

    /// <summary>
    /// Opens Main from the cover on a board of the test's own, with the stored paths given.
    /// </summary>
    public void OpenLevel(int[,] board, params string[] paths)
    {
        GameObject.Find("ContinueButton").GetComponent<Button>().onClick.Invoke();
        Level.level.BluePrint = board;
        Level.level.stepPath = paths;
        Level.level.stepCounts = paths[0].Length;
        Do("wait 2");
    }

    public int[,] Board
    {
        get
        {
            int[,] board = new int[6, 6];
            foreach (Tile tile in UnityEngine.Object.FindObjectsOfType<Tile>())
            {
                board[tile.indRow, tile.indCol] = tile.Number;
            }
            return board;
        }
    }

    /// <summary>
    /// The board as rows of numbers, "/" between rows.
    /// </summary>
    public string BoardText
    {
        get
        {
            int[,] board = Board;
            return string.Join("/", Enumerable.Range(0, 6).Select(r => string.Join(" ", Enumerable.Range(0, 6).Select(c => board[r, c]))));
        }
    }

    public string Buttons
    {
        get { return Screen.Split('\n').First(line => line.StartsWith("buttons:")) + " "; }
    }

    /// <summary>
    /// Swipes a path of U, D, L and R, one command a letter.
    /// </summary>
    public void Swipe(string path)
    {
        foreach (char move in path)
        {
            Do("swipe " + new[] { "up", "down", "left", "right" }["UDLR".IndexOf(move)]);
        }
    }

    public GameState State
    {
        get { return UnityEngine.Object.FindObjectOfType<GameManager>().State; }
    }
}
