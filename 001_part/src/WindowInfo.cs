using System;

/// <summary>
/// Plain holder for a window's handle, title and class name. It does no validation and no lookup of
/// its own.
/// </summary>
internal sealed class WindowInfo : HandlePair
{
    /// <summary>
    /// Starts as IntPtr.Zero and the strings start as null until they are set.
    /// </summary>
    private IntPtr _Handle    = default;
    private string _Title     = default;
    private string _ClassName = default;

    public WindowInfo()
    {
    }

    /// <summary>
    /// Returns the stored handle
    /// </summary>
    public IntPtr GetHandle()
    {
        return _Handle;
    }

    /// <summary>
    /// Sets the stored handle
    /// </summary>
    public void SetHandle(IntPtr value)
    {
        _Handle = value;
    }

    /// <summary>
    /// Returns the stored title
    /// </summary>
    public string GetTitle()
    {
        return _Title;
    }

    /// <summary>
    /// Sets the stored title
    /// </summary>
    public void SetTitle(string value)
    {
        _Title = value;
    }

    /// <summary>
    /// Returns the stored class name
    /// </summary>
    public string GetClassName()
    {
        return _ClassName;
    }

    /// <summary>
    /// Sets the stored class name
    /// </summary>
    public void SetClassName(string value)
    {
        _ClassName = value;
    }
}
