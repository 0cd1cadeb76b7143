/*
 * Contract for raising a property-change notice by property name.
 */
namespace Velmetix.Core
{
    public interface IBase
    {
        void OnPropertyChanged(string name);
    }
}
