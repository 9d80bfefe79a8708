/// <summary>The level themes, in the order of GameScript.themeParents.</summary>
public enum LevelTheme
{
    grass,
    desert,
    snow
}
