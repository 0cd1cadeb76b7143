namespace Velmetix.Core
{
    /// <summary>
    /// Base of every model object: notifies property changes, so undo of a property change refreshes its views.
    /// </summary>
    public class ModelBase : Base
    {
        public ModelBase()
        {
        }
    }
}
