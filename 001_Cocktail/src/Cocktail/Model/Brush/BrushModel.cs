/*
 * Base for all brush models: any PropertyChanged the model raises is forwarded as the
 * parameterless BrushParamsChanged event, which BrushHolder listens to. XmlInclude lets
 * XmlSerializer write and read each subclass through this base type.
 */
using Velmetix.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Cocktail.Model.BrushModel
{
	[Serializable]
	[XmlInclude(typeof(SolidColor))]
	[XmlInclude(typeof(LinearGradient))]
	[XmlInclude(typeof(RadialGradient))]
	[XmlInclude(typeof(Image))]
	[XmlInclude(typeof(SvgDrawing))]
	[XmlInclude(typeof(Visual))]
	public class BrushModel : ModelBase
	{
		public BrushModel() : base()
		{
			this.PropertyChanged += BrushModel_PropertyChanged;
		}

		protected void BrushModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnBrushParamsChanged();
		}

		public event Action BrushParamsChanged;

		protected void OnBrushParamsChanged()
		{
			this.BrushParamsChanged?.Invoke();
		}
	}
}
