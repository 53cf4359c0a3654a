/// <summary>
/// Resources path prefixes for missile prefabs and level map prefabs.
/// </summary>
public class Consts
{
    public const string MisslePath = "Prefabs/missles/";
    public const string Level_Maps = "Prefabs/bgs/";
}
