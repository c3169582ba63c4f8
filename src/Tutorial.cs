/// <summary>
/// Carries the tutorial page to open across the scene load, like Level.level for a level.
/// </summary>
public class Tutorial
{
    public static Tutorial tutorial = new Tutorial();

    public int Id { get; set; }
}
