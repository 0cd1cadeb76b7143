/*
 * Keeps a FlowDocument's PagePadding fixed to the value of this attached property. Setting the
 * attached value copies it onto the document and starts watching the document's own PagePadding,
 * and any later change to it is overwritten with the attached value.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Cocktail.View
{
    // Reapplies the attached PagePadding whenever a FlowDocument's own PagePadding changes.
    public static class FlowDocumentPagePadding
    {
	    public static readonly DependencyProperty PagePaddingProperty = DependencyProperty.RegisterAttached("PagePadding", typeof(Thickness), typeof(FlowDocumentPagePadding), new UIPropertyMetadata(new Thickness(Double.NegativeInfinity),
			    ((a, b) =>
			    {
				    FlowDocument flowDocument = a as FlowDocument;
				    if (flowDocument == null)
				    {
					    return;
				    }
				    var desc = DependencyPropertyDescriptor.FromProperty(FlowDocument.PagePaddingProperty, typeof(FlowDocument));
				    // Unsubscribing before the write keeps PaddingChanged from running on this
				    // assignment, and re-adding afterwards leaves one subscription however often
				    // the attached value is set.
				    desc.RemoveValueChanged(flowDocument, PaddingChanged);
				    flowDocument.PagePadding = (Thickness)b.NewValue;
				    desc.AddValueChanged(flowDocument, PaddingChanged);
			    })));

	    public static Thickness GetPagePadding(DependencyObject obj)
	    {
		    return (Thickness)obj.GetValue(PagePaddingProperty);
	    }

	    public static void SetPagePadding(DependencyObject obj, Thickness value)
	    {
		    obj.SetValue(PagePaddingProperty, value);
	    }

	    /// <summary>
	    /// The write-back raises another change only if the value differs, so after one pass the
	    /// value is equal and WPF reports no further change.
	    /// </summary>
	    public static void PaddingChanged(object s, EventArgs e)
	    {
		    ((FlowDocument)s).PagePadding = GetPagePadding((DependencyObject)s);
	    }
    }
}
