/*
 * Mediator message identifiers; ContextMenuSelectionChanged is the sole member.
 */
namespace FollowerCore.Mediator
{
    public enum Messages
    {
        ContextMenuSelectionChanged
    }
}
