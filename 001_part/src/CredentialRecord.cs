/// <summary>
/// One remembered credential of the vault. RecordId is the lookup key built by CredentialVault;
/// Account and Server hold protected, base64 encoded values (see CredentialVault.Encrypt).
/// </summary>
public sealed class CredentialRecord
{
    public string RecordId;

    public string Label;

    public string Note;

    public string Account;

    public string Server;

    public string Secret;

    public CredentialRecord(string id)
    {
        RecordId = id;
    }

    /// <summary>
    /// A password-only record: the profile name goes into Label and the user name into Secret,
    /// the two fields that CredentialVault.RemoveByName matches on.
    /// </summary>
    public CredentialRecord(string id, string configName, string username)
    {
        RecordId = id;
        Label = configName;
        Secret = username;
    }
}
