/// <summary>
/// Gathers the tag and layer names used across the game as static read-only properties, so callers
/// compare against one spelling instead of repeating literals. Tags returns the tag strings, and
/// Layers below returns integer layer indices.
/// </summary>
public static class Tags
{
  public static string Untagged { get { return "Untagged"; } }
  public static string Respawn { get { return "Respawn"; } }
  public static string Finish { get { return "Finish"; } }
  public static string EditorOnly { get { return "EditorOnly"; } }
  public static string MainCamera { get { return "MainCamera"; } }
  public static string Player { get { return "Player"; } }
  public static string GameController { get { return "GameController"; } }
  public static string Walls { get { return "Walls"; } }
  public static string Ground { get { return "Ground"; } }
  public static string Smashable { get { return "Smashable"; } }
  public static string Sand { get { return "Sand"; } }
  public static string Grass { get { return "Grass"; } }
	public static string AIWalls { get { return "AIWalls"; } }
}

/// <summary>
/// Values are layer indices, not bitmasks, so a physics layer mask needs 1 &lt;&lt; index
/// (Layers.Car gives 1 &lt;&lt; 10 = 1024). Indices 3, 6 and 7 have no entry here.
/// </summary>
public static class Layers
{
  public static int Default { get { return 0; } }
  public static int TransparentFX { get { return 1; } }
  public static int IgnoreRaycast { get { return 2; } }
  public static int Water { get { return 4; } }
  public static int UI { get { return 5; } }
  public static int Ground { get { return 8; } }
  public static int HigherGround { get { return 9; } }
  public static int Car { get { return 10; } }
  public static int Walls { get { return 11; } }
  public static int CarBodyMesh { get { return 12; } }
  public static int Bullbar { get { return 13; } }
  public static int AIBullbar { get { return 14; } }
  public static int SkidCollision { get { return 15; } }
  public static int OutOfBounds { get { return 16; } }
	public static int AIWalls { get { return 17; } }
	public static int AICar { get { return 18; } }
}
