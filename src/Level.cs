/// <summary>
/// The game's 100 levels. Setting Id loads that level: its blueprint ([row, col]), its stored
/// paths (letters U, D, L, R, all of one length) and stepCounts, that length.
/// </summary>
public class Level
{
    public static Level level = new Level();
    private int id;
    public int stepCounts;
    public string[] stepPath;
    public int[,] BluePrint;

    public int Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
            BluePrint = bluePrints[id - 1];
            stepPath = stepPaths[id - 1];
            stepCounts = stepPath[0].Length;
        }
    }

    private static readonly string[][] stepPaths = new string[][]
    {
        new string[] { "L" },
    };

    private static readonly int[][,] bluePrints = new int[][,]
    {
        new int[,] { { 1, 0, 1, 0, 0, 0 }, { 0, 0, 0, 0, 0, 0 }, { 0, 0, 0, 0, 0, 0 }, { 0, 0, 0, 0, 0, 0 }, { 0, 0, 0, 0, 0, 0 }, { 0, 0, 0, 0, 0, 0 } },
    };
}
