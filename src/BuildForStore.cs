/// <summary>The store a build is made for.</summary>
public enum BuildForStore
{
    googlePlay,
    amazon,
    appStore
}
