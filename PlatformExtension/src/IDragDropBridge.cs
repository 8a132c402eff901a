namespace PlatformExtension
{
    /// <summary>
    /// The object that DragDrop.SetDragDropBridge hands to the native host for its drag and drop
    /// callbacks.
    /// </summary>
    public interface IDragDropBridge
    {
    }
}
