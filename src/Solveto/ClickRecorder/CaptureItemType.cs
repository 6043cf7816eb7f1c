using System;

namespace Solveto.ClickRecorder
{
    /// <summary>
    /// Type of a <see cref="CaptureItem"/>.
    /// </summary>
    /// <remarks>
    /// The names are resource keys (TextSettings builds "MouseClickFormat" etc. from them) and
    /// saved documents store the values: keep both stable.
    /// </remarks>
    public enum CaptureItemType
    {
        None = 0,
        MouseDown = 1,
        MouseUp = 2,
        MouseClick = 3,
        MouseDoubleClick = 4,
        KeyPress = 5,
        StateChange = 6,
        ValueChange = 7,
        WindowForeground = 8,
        SelectionChange = 9,
        Focus = 10,
        NameChange = 11,
        LocationChange = 12,
        Caret = 13,
        HotTrack = 14,
        TextSelectionChange = 15,
        ScrollingEnd = 16,
        MenuPopupStart = 17,
        MenuPopupEnd = 18,
        MovePointAbs = 19,
        MovePointRel = 20,
        MouseClickGroup = 21,
        MouseRightClickGroup = 22,
        MouseDragGroup = 23,
        MenuActivated = 24,
    }

    /// <summary>
    /// What earlier items are composed into the image of a <see cref="CaptureTargetItem"/>.
    /// </summary>
    [Flags]
    public enum CaptureItemCompositionFlags
    {
        None = 0,
        /// <summary>The images of earlier items.</summary>
        Items = 1,
        /// <summary>The highlight rectangles of earlier items.</summary>
        Highlights = 2,
        All = Items | Highlights,
    }
}
