/// <summary>
/// Holds a web site's name, server bindings and application pool, shown by ToString as "name
/// (bindings) [pool]"; only AppPool stays writable.
/// </summary>
public class WebSiteInfo {
    public readonly string Name;
    public readonly string ServerBindings;
    public string AppPool;

    public WebSiteInfo(string name, string bindings, string pool) {
        Name = name;
        ServerBindings = bindings;
        AppPool = pool;
    }

    public override string ToString() {
        return string.Format("{0} ({1}) [{2}]", Name, ServerBindings, AppPool);
    }
}
