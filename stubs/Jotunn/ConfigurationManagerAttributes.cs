// Stand-in for the ConfigurationManagerAttributes tag that Jotunn reads: put in a setting's
// ConfigDescription tags, it tells a settings window how to show the row and Jotunn's config sync
// which settings the server controls (IsAdminOnly).
#pragma warning disable CS0649

public sealed class ConfigurationManagerAttributes
{
    /// <summary>The server's value is sent to the clients, and only an admin may change it.</summary>
    public bool IsAdminOnly;

    /// <summary>False hides the row in a settings window; null leaves it to the window.</summary>
    public bool? Browsable;

    /// <summary>True shows the row without letting it be edited.</summary>
    public bool? ReadOnly;

    /// <summary>True hides the row's "reset to default" button.</summary>
    public bool? HideDefaultButton;
}
