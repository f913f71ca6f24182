using System.Collections.Generic;

/// <summary>
/// The profile file of the second kind of RAS connection.
/// </summary>
public sealed class ConnectionAuthenticator : RasConnectionConfig
{
    public ConnectionAuthenticator(string paramSetupPath, bool performFormLoad = true)
    {
        this.FilePath = paramSetupPath;
        if (!performFormLoad)
            return;
        this.Load();
    }
}
