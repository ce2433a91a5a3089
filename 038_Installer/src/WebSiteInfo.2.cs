/// <summary>
/// Holds a site name and its binding text, shown as "Name (bindings)" in lists.
/// </summary>
public class WebSiteInfo
{
    public readonly string Name;
    public readonly string ServerBindings;

    public WebSiteInfo(string name, string bindings)
    {
        Name = name;
        ServerBindings = bindings;
    }

    public override string ToString()
    {
        return string.Format("{0} ({1})", Name, ServerBindings);
    }
}
