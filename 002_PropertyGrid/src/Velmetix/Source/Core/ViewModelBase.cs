/*
 * Base view model that wraps a model object and builds a PropertyCollection over it, sharing the
 * given undo context. It claims that context as owner only when the context has no owner yet.
 * IsSelected, IsExpanded and Properties raise change notices through Base. DisplayName prefers the
 * collection's Identifier value and falls back to the model's type name. Release passes on to the
 * collection.
 */
using Velmetix.Core.Undo;

namespace Velmetix.Core
{
    /// <summary>
    /// Base of the view models: wraps a model, exposes its annotated properties for the property grid and owns its undo context.
    /// </summary>
    public class ViewModelBase : Base
    {
        private readonly object m_model;
        private readonly IUndoContext m_undoContext;
        private PropertyCollection m_properties;
        protected bool m_isSelected;
        private bool m_isExpanded;

        public ViewModelBase()
        {
        }

        public ViewModelBase(object model, IUndoContext undoContext)
        {
            m_model = model;
            m_undoContext = undoContext;
            // The first view model built on a context keeps ownership; later ones that share it
            // leave Owner unchanged.
            if (undoContext != null && undoContext.Owner == null)
            {
                undoContext.Owner = this;
            }
            // With a null model, Properties stays null, and DisplayName then gives null.
            if (model != null)
            {
                m_properties = new PropertyCollection(model, undoContext);
            }
        }

        public PropertyCollection Properties
        {
            get { return m_properties; }
            protected set { m_properties = value; OnPropertyChanged("Properties"); }
        }

        public IUndoContext UndoContext
        {
            get { return m_undoContext; }
        }

        public virtual bool IsSelected
        {
            get { return m_isSelected; }
            set { m_isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set { m_isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public virtual string DisplayName
        {
            get { return Properties?.Identifier?.Value?.ToString() ?? m_model?.GetType().Name; }
        }

        public virtual void Release()
        {
            m_properties?.Release();
        }
    }
}
