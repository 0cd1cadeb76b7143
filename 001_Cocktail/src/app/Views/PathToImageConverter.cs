/*
 * Turns a path value into a BitmapImage for one-way bindings. A null value gives null, meaning no
 * image, and any failure while loading gives UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace App.Views;

public sealed class PathToImageConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value != null)
		{
			BitmapImage bitmapImage = new BitmapImage();
			try
			{
				string path = value.ToString();
				bitmapImage.BeginInit();
				// OnLoad reads the whole image during EndInit, so the file is not held open
				// afterwards; IgnoreImageCache reloads a changed file at the same path instead of
				// reusing the cached image.
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
				// Only absolute URIs are accepted; a relative path throws here and falls into the
				// catch.
				bitmapImage.UriSource = new Uri(path, UriKind.Absolute);
				bitmapImage.EndInit();
			}
			catch
			{
				return DependencyProperty.UnsetValue;
			}
			return bitmapImage;
		}
		return null;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
