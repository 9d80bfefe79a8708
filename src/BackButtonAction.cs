/// <summary>What the help panel's Done (back) button does.</summary>
public enum BackButtonAction
{
    hideHelp,
    goToHelpMain
}
