using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

// Groups several undoable operations into one.
public class AtomicOperationGroup : IUndoableOperation
{
    /// <summary>
    /// Order matters: Execute runs operations in insertion order, and Undo runs them in reverse.
    /// </summary>
    private List<IUndoableOperation> operations = new List<IUndoableOperation>();
    private readonly Dictionary<(object, PropertyInfo), PropertyChangeOperation> propertyChanges = new Dictionary<(object, PropertyInfo), PropertyChangeOperation>();

    public void AddOperation(IUndoableOperation operation)
    {
        operations.Add(operation);
    }

    public void RemoveOperation(IUndoableOperation operation)
    {
        // Add accepts duplicates, and List.Remove drops only the first matching entry.
        operations.Remove(operation);
    }

    // True when the group holds an executed operation, also inside a nested group.
    public bool DidExecute()
    {
        // Any operation that is not a group counts as executed. An empty group, or one holding
        // only empty groups, returns false.
        return operations.Any(o => !(o is AtomicOperationGroup group) || group.DidExecute());
    }

    public void Execute()
    {
        foreach (var operation in operations)
            operation.Execute();
    }

    public void Undo()
    {
        // Reverse order undoes later operations first, because they may depend on state left by
        // earlier ones.
        for (int i = operations.Count - 1; i >= 0; i--)
            operations[i].Undo();
    }
}


/// <summary>
/// Selects the property's data template, updating the property's value first when a converter is set.
/// </summary>
internal class PropertyTemplateSelector : System.Windows.Controls.DataTemplateSelector
{
    /// <summary>
    /// Returns null for anything that is not a Property, so no template is chosen there.
    /// </summary>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (container is FrameworkElement element && item is Property property)
        {
            // If the converter was found, set the new editor template.
            if (property.Metadata.Converter != null)
                property.UpdateValue();

            return property.DataTemplate; // Use override template.
        }
        return null;
    }
}

/// <summary>
/// Selects the property's extended data template, updating the property's value first when a converter is set.
/// </summary>
internal class ExtendedPropertyTemplateSelector : System.Windows.Controls.DataTemplateSelector
{
    /// <summary>
    /// Same rule as PropertyTemplateSelector, but returns the extended template.
    /// </summary>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (container is FrameworkElement element && item is Property property)
        {
            // If the converter was found, set the new editor template.
            if (property.Metadata.Converter != null)
                property.UpdateValue();

            return property.ExtendedDataTemplate; // Use override template.
        }
        return null;
    }
}
