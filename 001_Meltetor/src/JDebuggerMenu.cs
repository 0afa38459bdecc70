/// <summary>
/// Base for named debug menus: subclasses implement Display and may override LateDisplay.
/// </summary>
public abstract class JDebuggerMenu
{
    public bool visible;
    public string title;
    public abstract void Display();

    public JDebuggerMenu(string name) { title = name; }

    public virtual void LateDisplay() {}
}
