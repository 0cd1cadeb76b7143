/*
 * Wraps one shape subpath and keeps a collection of PointViewModel objects in step with the
 * subpath's model points. Release frees that collection and drops the model reference.
 */
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor;

public class SubPathViewModel : Velmetix.Core.ViewModelBase
{
    /// <summary>
    /// Name of the subpath's IsClosed property, taken with nameof so it follows any rename of the
    /// model member.
    /// </summary>
    public const string ClosedPropertyName = nameof(Cocktail.Model.Layers.ShapeSubPath.IsClosed);

    private Velmetix.Core.SyncedCollection<PointViewModel> m_points;

    public Model.Layers.ShapeSubPath Model
    {
        get;
        private set;
    }
    
    public double Rotation => Model.Rotation;

    public Velmetix.Core.SyncedCollection<PointViewModel> Points
    {
        get { return m_points; }
    }

    public SubPathViewModel(Model.Layers.ShapeSubPath model, Velmetix.Core.Undo.IUndoContext undoContext)
        : base(model, undoContext)
    {
        this.Model = model;
        // The factory turns each ShapePoint into a new PointViewModel with this view model's undo
        // context, and turns any other item into null.
        this.m_points = new Velmetix.Core.SyncedCollection<PointViewModel>(model.Points, undoContext, item =>
        {
            var pointModel = item as Model.Layers.ShapePoint;
            if (pointModel == null)
                return null;
            return new PointViewModel(pointModel, this.UndoContext);
        });
    }

    public override void Release()
    {
        if (this.m_points != null)
            this.m_points.Release();
        this.m_points = null;

        this.Model = null;
        base.Release();
    }
}
