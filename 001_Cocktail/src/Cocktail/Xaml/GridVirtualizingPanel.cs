/*
 * Lays out equally sized item containers in a wrapping grid and creates containers only for the
 * rows in view, scrolling vertically through its own IScrollInfo implementation. Each measure pass
 * updates the extent and viewport from the available size and the owner's item count. It then
 * works out the visible index range from the vertical offset, recycles containers outside that
 * range and generates the missing ones in order. Arrange places each realized child at the cell
 * given by its item index. Scrolling clamps the offset, moves a render transform on the panel and
 * triggers a new measure so the realized range follows the offset; horizontal scrolling is not
 * supported.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace App.Views;

public sealed class GridVirtualizingPanel : VirtualizingPanel, IScrollInfo
{
    private Boolean canVerticallyScroll;
    private Boolean canHorizontallyScroll;
    private Double extentWidth;
    private Double extentHeight;
    private Double viewportWidth;
    private Double viewportHeight;
    private Double horizontalOffset;
    private Double verticalOffset;
    private ScrollViewer scrollOwner;
    /// <summary>
    /// Applied as the panel's RenderTransform. Its Y is set to minus the vertical offset, so
    /// children arranged at absolute grid positions appear scrolled.
    /// </summary>
    private readonly TranslateTransform scrollTransform = new TranslateTransform();

    public GridVirtualizingPanel() {
        this.RenderTransform = scrollTransform;
    }

    /// <summary>
    /// Defaults to 128. Changing it invalidates both measure and arrange, so the items per row, the
    /// extent and the visible range are all recomputed.
    /// </summary>
    public static readonly DependencyProperty ItemWidthProperty = DependencyProperty
        .Register("ItemWidth", typeof(Double), typeof(GridVirtualizingPanel), new FrameworkPropertyMetadata(128.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public static readonly DependencyProperty ItemHeightProperty = DependencyProperty
        .Register("ItemHeight", typeof(Double), typeof(GridVirtualizingPanel), new FrameworkPropertyMetadata(128.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public Double ItemWidth
    {
        get { return (Double)GetValue(ItemWidthProperty); }
        set { SetValue(ItemWidthProperty, value); }
    }

    public Double ItemHeight
    {
        get { return (Double)GetValue(ItemHeightProperty); }
        set { SetValue(ItemHeightProperty, value); }
    }

    #region IScrollInfo implementation

    /// <summary>
    /// Stored for the ScrollViewer; no scrolling method here reads either flag.
    /// </summary>
    public Boolean CanVerticallyScroll { get => canVerticallyScroll; set => canVerticallyScroll = value; }

    public Boolean CanHorizontallyScroll { get => canHorizontallyScroll; set => canHorizontallyScroll = value; }

    /// <summary>
    /// UpdateScrollInfo sets the extent: the width is the whole columns times ItemWidth and the
    /// height is all rows times ItemHeight.
    /// </summary>
    public Double ExtentWidth => this.extentWidth;

    protected void SetExtentWidth(Double value) {
        this.extentWidth = value;
    }

    public Double ExtentHeight => this.extentHeight;

    protected void SetExtentHeight(Double value) {
        this.extentHeight = value;
    }

    public Double ViewportWidth => this.viewportWidth;

    protected void SetViewportWidth(Double value) {
        this.viewportWidth = value;
    }

    public Double ViewportHeight => this.viewportHeight;

    protected void SetViewportHeight(Double value) {
        this.viewportHeight = value;
    }

    public Double HorizontalOffset => this.horizontalOffset;

    protected void SetHorizontalOffsetValue(Double value) {
        this.horizontalOffset = value;
    }

    public Double VerticalOffset => this.verticalOffset;

    protected void SetVerticalOffsetValue(Double value) {
        this.verticalOffset = value;
    }

    /// <summary>
    /// Set by a hosting ScrollViewer; it can be null, so each notification checks it first.
    /// </summary>
    public ScrollViewer ScrollOwner { get => scrollOwner; set => scrollOwner = value; }

    /// <summary>
    /// Line and wheel steps move half an item height, for example 64 pixels with the default
    /// ItemHeight of 128.
    /// </summary>
    public void LineUp() {
        SetVerticalOffset(this.VerticalOffset - this.ItemHeight / 2);
    }

    public void LineDown() {
        SetVerticalOffset(this.VerticalOffset + this.ItemHeight / 2);
    }

    /// <summary>
    /// Every horizontal scroll request throws NotSupportedException.
    /// </summary>
    public void LineLeft() {
        throw new NotSupportedException();
    }

    public void LineRight() {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Page steps move one full viewport height.
    /// </summary>
    public void PageUp() {
        SetVerticalOffset(this.VerticalOffset - this.ViewportHeight);
    }

    public void PageDown() {
        SetVerticalOffset(this.VerticalOffset + this.ViewportHeight);
    }

    public void PageLeft() {
        throw new NotSupportedException();
    }

    public void PageRight() {
        throw new NotSupportedException();
    }

    public void MouseWheelUp() {
        SetVerticalOffset(this.VerticalOffset - this.ItemHeight / 2);
    }

    public void MouseWheelDown() {
        SetVerticalOffset(this.VerticalOffset + this.ItemHeight / 2);
    }

    public void MouseWheelLeft() {
        throw new NotSupportedException();
    }

    public void MouseWheelRight() {
        throw new NotSupportedException();
    }

    public void SetHorizontalOffset(Double offset) {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Clamps the offset to the range from 0 to ExtentHeight minus ViewportHeight, and forces it to
    /// 0 when the content fits the viewport. Example with an extent of 1280 and a viewport of 500:
    /// a request of 900 becomes 780, and -10 becomes 0.
    /// </summary>
    public void SetVerticalOffset(Double offset) {
        if (offset < 0 || this.ViewportHeight >= this.ExtentHeight)
        {
            offset = 0;
        }
        else if (offset + this.ViewportHeight >= this.ExtentHeight)
        {
            offset = this.ExtentHeight - this.ViewportHeight;
        }

        SetVerticalOffsetValue(offset);
        if (this.ScrollOwner != null)
        {
            this.ScrollOwner.InvalidateScrollInfo();
        }
        // Children are arranged at absolute grid positions, so shifting the whole panel up by the
        // offset scrolls them into view.
        scrollTransform.Y = -offset;

        // Force us to realize the correct range
        InvalidateMeasure();
    }

    /// <summary>
    /// Scrolls the least distance that brings the child's whole row into view. It either puts the
    /// row's top at the viewport top or the row's bottom at the viewport bottom. The rectangle is
    /// returned unchanged, and visuals that are not direct children cause no scroll.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle) {
        for (Int32 index = 0; index < this.InternalChildren.Count; ++index)
        {
            if (this.InternalChildren[index] == visual)
            {
                Int32 itemIndex = this.ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(index, 0));
                // For example, item 7 with 3 items per row lies in row 2, whose top is at 256 with
                // the default height.
                Int32 row = itemIndex / CalculateChildrenPerRow(this.ExtentWidth);
                Double top = row * this.ItemHeight;
                if (top < this.VerticalOffset)
                {
                    SetVerticalOffset(top);
                }
                else if (top + this.ItemHeight > this.VerticalOffset + this.ViewportHeight)
                {
                    SetVerticalOffset(top + this.ItemHeight - this.ViewportHeight);
                }
                return rectangle;
            }
        }
        return rectangle;
    }

    #endregion

    #region Panel overrides

    /// <summary>
    /// Recomputes scroll data with the final size and places each realized child at its grid cell.
    /// It resets the offset to 0 if the visible range comes out inverted.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize) {
        IItemContainerGenerator generator = this.ItemContainerGenerator;

        UpdateScrollInfo(finalSize);

        for (Int32 i = 0; i < this.Children.Count; i++)
        {
            UIElement child = this.Children[i];

            // Map the child offset to an item offset
            Int32 itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));

            ArrangeChild(itemIndex, child, finalSize);
        }
        GetVisibleRange(out Int32 firstViewIndex, out Int32 lastViewIndex);
        // The range inverts when the stored offset lies past the items, for example after items
        // are removed. With 10 items, 3 per row and an offset of 1280, the start is 30 while the
        // end is clamped to 9, so the offset resets.
        if (lastViewIndex > 0 && lastViewIndex < firstViewIndex)
        {
            SetVerticalOffset(0.0);
        }
        return finalSize;
    }

    /// <summary>
    /// Realizes exactly the items in the visible range. Out-of-range children are removed first,
    /// then the generator walks forward from the first visible item, so childIndex stays aligned
    /// with the item being generated.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) {
        UpdateScrollInfo(availableSize);

        GetVisibleRange(out Int32 startIndex, out Int32 endIndex);

        // Remove all children that are out of the range
        RemoveOutOfRangeChildren(startIndex, endIndex);

        var children = InternalChildren;
        var generator = this.ItemContainerGenerator;

        // Get the generator position of the first visible data item
        GeneratorPosition startPos = generator.GeneratorPositionFromIndex(startIndex);
        // Get index where we'd insert the child for this position. If the item is realized
        // (position.Offset == 0), it's just position.Index, otherwise we have to add one to
        // insert after the corresponding child
        Int32 childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

        // Passing true lets generation start on an already realized container. Disposing the
        // returned object ends the generation batch.
        using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
        {
            for (Int32 itemIndex = startIndex; itemIndex <= endIndex; itemIndex++)
            {
                // Generate the child
                UIElement child = generator.GenerateNext(out Boolean newlyRealized) as UIElement;

                if (newlyRealized)
                {
                    // Insert the child into this panel's children
                    if (childIndex >= children.Count)
                    {
                        AddInternalChild(child);
                    }
                    else
                    {
                        InsertInternalChild(childIndex, child);
                    }
                }
                else
                {
                    // The child has already been created, let's be sure it's in the right spot
                    if (childIndex >= children.Count)
                    {
                        AddInternalChild(child);
                    }
                    else if (child != children[childIndex])
                    {
                        // The child has already been created and is in the wrong position
                        InsertInternalChild(childIndex, child);
                    }
                }

                // Prepare the child
                generator.PrepareItemContainer(child);

                // Measure the child
                child.Measure(GetChildSize());

                // Move on to the next child
                childIndex++;
            }
        }
        // The panel's desired size is the available size; the content size reaches the
        // ScrollViewer through the extent values instead.
        return availableSize;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The ScrollOwner is asked to re-read scroll data only when the extent or the viewport
    /// actually changed. An owner with no items counts as zero items.
    /// </summary>
    private void UpdateScrollInfo(Size maxSize) {
        // See how many children we have
        ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
        Int32 childrenCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

        // Compute the total extent
        Size extent = GetExtent(maxSize, childrenCount);

        // Update extent and scroll data if needed
        if (extent.Width != ExtentWidth || extent.Height != ExtentHeight)
        {
            SetExtentWidth(extent.Width);
            SetExtentHeight(extent.Height);
            if (this.ScrollOwner != null)
            {
                this.ScrollOwner.InvalidateScrollInfo();
            }
        }

        // Update viewport data if needed
        if (maxSize.Width != this.ViewportWidth || maxSize.Height != this.ViewportHeight)
        {
            SetViewportWidth(maxSize.Width);
            SetViewportHeight(maxSize.Height);
            if (this.ScrollOwner != null)
            {
                this.ScrollOwner.InvalidateScrollInfo();
            }
        }
    }

    /// <summary>
    /// Example with a width of 500 and an item width of 128: floor(3.9) gives 3 items per row and a
    /// width of 384. Ten items then need ceil(10/3) = 4 rows, a height of 512.
    /// </summary>
    private Size GetExtent(Size maxSize, Int32 childrenCount) {
        // Compute the total extent
        Int32 childrenPerRow = CalculateChildrenPerRow(maxSize.Width);
        Double width = childrenPerRow * this.ItemWidth;
        Double height = this.ItemHeight * Math.Ceiling((Double)childrenCount / childrenPerRow);

        return new Size(width, height);
    }

    /// <summary>
    /// Covers every whole row that overlaps the viewport. Example with an offset of 200, a viewport
    /// of 500, a height of 128 and 3 per row: start = floor(1.56)·3 = 3 and end = ceil(5.47)·3 − 1
    /// = 17, then end is clamped to the item count minus 1. With no items the end becomes -1, so
    /// the generation loop in MeasureOverride does nothing.
    /// </summary>
    private void GetVisibleRange(out Int32 startIndex, out Int32 endIndex) {
        // ExtentWidth is a whole multiple of ItemWidth, so dividing it again gives back the column
        // count that GetExtent used.
        Int32 childrenPerRow = CalculateChildrenPerRow(ExtentWidth);
        startIndex = (Int32)Math.Floor(VerticalOffset / this.ItemHeight) * childrenPerRow;
        // -1 to make it zero based
        endIndex = (Int32)Math.Ceiling((VerticalOffset + this.ViewportHeight) / this.ItemHeight) * childrenPerRow - 1;

        // Make sure the end index isn't too big
        ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
        Int32 childrenCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;
        if (endIndex >= childrenCount)
        {
            endIndex = childrenCount - 1;
        }
    }

    private Size GetChildSize() => new Size(this.ItemWidth, this.ItemHeight);

    private void ArrangeChild(Int32 itemIndex, UIElement child, Size finalSize) {
        Int32 childrenPerRow = CalculateChildrenPerRow(ExtentWidth);
        Int32 row = itemIndex / childrenPerRow;
        Int32 column = itemIndex % childrenPerRow;

        child.Arrange(new Rect(column * this.ItemWidth, row * this.ItemHeight, this.ItemWidth, this.ItemHeight));
    }

    /// <summary>
    /// With an infinite width, the row length is the current number of realized children. Otherwise
    /// it is as many whole items as fit, with at least one, so a width of 100 with 128-pixel items
    /// still gives 1.
    /// </summary>
    private Int32 CalculateChildrenPerRow(Double availableWidth) {
        Int32 childrenPerRow;
        if (availableWidth == Double.PositiveInfinity)
        {
            childrenPerRow = this.Children.Count;
        }
        else
        {
            childrenPerRow = Math.Max(1, (Int32)Math.Floor(availableWidth / this.ItemWidth));
        }
        return childrenPerRow;
    }

    /// <summary>
    /// Walks backwards so that removing a child does not shift the indices still to be visited.
    /// Each out-of-range container is recycled in the generator and then removed from the panel.
    /// </summary>
    private void RemoveOutOfRangeChildren(Int32 minDesiredGenerated, Int32 maxDesiredGenerated) {
        // Go through the children and figure out which ones are out of range
        UIElementCollection children = this.InternalChildren;
        var generator = this.ItemContainerGenerator as IRecyclingItemContainerGenerator;

        for (Int32 i = children.Count - 1; i >= 0; i--)
        {
            GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);

            // Map the child index to a data index
            Int32 itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);

            // Check if the item index is out of the extents
            if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
            {
                // The child is out of range, recycle it and remove it
                generator.Recycle(childGeneratorPos, 1);
                this.RemoveInternalChildRange(i, 1);
            }
        }
    }

    /// <summary>
    /// Containers of removed, replaced or moved items are taken out of the children so the next
    /// measure regenerates them where they belong. Other actions make no change to the children
    /// here.
    /// </summary>
    protected override void OnItemsChanged(Object sender, ItemsChangedEventArgs args) {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Replace:
                RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                break;
            case NotifyCollectionChangedAction.Move:
                RemoveInternalChildRange(args.OldPosition.Index, args.ItemUICount);
                break;
        }
    }

    #endregion
}
