/*
 * Stand-in for gong-wpf-dragdrop: the handler interfaces and what they are handed.
 */
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Starts a drag: sets Data and the allowed Effects; Effects None cancels it.
    /// </summary>
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }

    /// <summary>
    /// DragOver sets the Effects (and an adorner type) for the pointer's place; Drop takes the data.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);
        void Drop(DropInfo dropInfo);
    }

    public class DragInfo
    {
        internal DragInfo(object sourceItem, Point itemDragStartPosition)
        {
            SourceItem = sourceItem;
            ItemDragStartPosition = itemDragStartPosition;
        }

        /// <summary>
        /// The list item pressed: the data item, or the element itself when it was added as an item.
        /// </summary>
        public object SourceItem { get; private set; }

        /// <summary>
        /// Where the item was pressed, relative to the item's own top left.
        /// </summary>
        public Point ItemDragStartPosition { get; private set; }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }
    }

    public class DropInfo
    {
        internal DropInfo(object data, UIElement visualTarget, Point position, int insertIndex)
        {
            Data = data;
            VisualTarget = visualTarget;
            Position = position;
            InsertIndex = insertIndex;
        }

        public object Data { get; private set; }

        /// <summary>
        /// The element that has the drop handler.
        /// </summary>
        public UIElement VisualTarget { get; private set; }

        /// <summary>
        /// The pointer, relative to VisualTarget.
        /// </summary>
        public Point Position { get; private set; }

        /// <summary>
        /// For an items control, the gap the pointer is nearest: 0 before the first item, Count
        /// after the last.
        /// </summary>
        public int InsertIndex { get; private set; }

        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// A DropTargetAdorner subclass to show over VisualTarget, or null for none.
        /// </summary>
        public Type DropTargetAdorner { get; set; }
    }
}
