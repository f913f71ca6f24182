/*
 * A RasConnectionConfig read from a file path that adds six field names to the base CollectFields
 * list and names itself with a fixed string before the base defaults run. With performFormLoad
 * false the constructor only records the path, and Load must be called later.
 */
using System.Collections.Generic;
using System.Windows.Forms;

public sealed class UserProfileStore : RasConnectionConfig {
    public UserProfileStore(string paramOvpnSetupPath, bool performFormLoad = true) {
        this.FilePath = paramOvpnSetupPath;
        if (!performFormLoad)
            return;
        this.Load();
    }

    protected override List<string> CollectFields() {
        List<string> list = base.CollectFields();
        list.AddRange(new List<string>() {
            StringResolver.DecodeString(-814994849),
            StringResolver.DecodeString(-814994538),
            StringResolver.DecodeString(-814994817),
            StringResolver.DecodeString(-814994838),
            StringResolver.DecodeString(-814994516),
            StringResolver.DecodeString(-814994503)
        });
        return list;
    }

    public override void ApplyDefaults() {
        this.SetName(StringResolver.DecodeString(-814973374));
        base.ApplyDefaults();
    }

    public override void Load() {
        base.Load();
    }

    protected override bool IsHandledKey(string key, List<string> values) {
        return base.IsHandledKey(key, values);
    }

    public override void HandleParts(params string[] values) {
        // Only values[0] is stored; an empty array throws IndexOutOfRangeException.
        this.PlainValues[StringResolver.DecodeString(-814973386)] = values[0];
    }
}
