/// <summary>
/// Takes in the records a provider fetch downloaded (RemoteFetchForm) as profiles of the program.
/// </summary>
public static class FRecordHarvester
{
    /// <summary>
    /// Imports the downloaded provider file the way a profile file is imported from a folder, and
    /// adds the new profile to the top of the menu. Runs on the main window's thread.
    /// </summary>
    public static void FetchPRRefresh(string path)
    {
        int id;
        string name;
        object[] result = AppEnvironment.ExpandAndStoreItems(path, out id, out name, true, true, false, true, null, true, null);
        // As in the folder import, a profile is added only for a result of true and a type.
        if (result.Length > 1 && (bool)result[0])
        {
            ProfileManager.AddProfileOfType(id.ToString(), result[1].ToString(), ProfileManager.ActiveMenu, 0);
        }
    }
}
