/*
 * Holds a horizontal and a vertical scroll offset and raises a property change notification on
 * every assignment, even when the value is unchanged.
 */
using Velmetix.Core;

namespace Cocktail.ViewModel
{
	public class ScrollInfoViewModel : Base
	{
		double m_scrollPosX;
		double m_scrollPosY;

		public ScrollInfoViewModel()
		{
		}

		public double ScrollPosX
		{
			get => m_scrollPosX;
			set
			{
				m_scrollPosX = value;
				OnPropertyChanged("ScrollPosX");
			}
		}

		public double ScrollPosY
		{
			get => m_scrollPosY;
			set
			{
				m_scrollPosY = value;
				OnPropertyChanged("ScrollPosY");
			}
		}
	}
}
