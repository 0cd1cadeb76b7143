using System;

namespace Velmetix
{
    /// <summary>
    /// Template part names of the Velmetix controls.
    /// </summary>
    public static class S
    {
        public const string COLLECTION_CONTROL_BUTTON_PART = "PART_Button";
        public const string COLLECTION_DETAILS_CONTROL_ITEMS_LIST_PART = "PART_ItemsList";
        public const string COLLECTION_DETAILS_CONTROL_TYPES_COMBO_BOX_PART = "PART_TypesComboBox";
        public const string COLLECTION_DETAILS_CONTROL_PROPERTY_GRID_PART = "PART_PropertyGrid";
        public const string COLLECTION_DETAILS_CONTROL_ADD_BUTTON_PART = "PART_AddButton";
        public const string COLLECTION_DETAILS_CONTROL_REMOVE_BUTTON_PART = "PART_RemoveButton";
        public const string COLLECTION_DETAILS_CONTROL_MOVE_UP_BUTTON_PART = "PART_MoveUpButton";
        public const string COLLECTION_DETAILS_CONTROL_MOVE_DOWN_BUTTON_PART = "PART_MoveDownButton";
    }

    /// <summary>
    /// Reflection helpers of the Velmetix controls.
    /// </summary>
    public static class S_REFLECTION
    {
        /// <summary>
        /// A new instance of the type through its parameterless constructor, or null when it has none.
        /// </summary>
        public static object CreateInstance(Type type)
        {
            return type?.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
        }
    }
}
