/// <summary>
/// Base of the window holders (WindowInfo): a window's handle paired with its texts. The holders
/// keep their own fields, so the base adds no members.
/// </summary>
internal abstract class HandlePair
{
}
