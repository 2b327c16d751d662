namespace SafeMove2AddIn.GUI.SafeMove_1
{
    /// <summary>
    /// The SafeMove 1 context menus are built by the view models themselves (see BuildContextMenu).
    /// </summary>
    internal static class StaticSafeMove1ContextMenu
    {
    }
}
