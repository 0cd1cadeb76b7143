/*
 * Loads the image file a bound value points to and returns it as a frozen BitmapImage. A FilePath
 * supplies its FullPath; a rooted string is used as it is, and a relative string is appended to
 * the session root path. A missing file or any exception is logged, and the result is then null.
 */
using System;
using System.Linq;
using System.Windows;
using Cocktail;
using Cocktail.Model;
using System.IO;
using System.Windows.Media.Imaging;

namespace App.Views
{
    public class FilePathConverter : ValueConverterBase
    {
        protected override object LoadImage(object value, Type type)
        {
            try
            {
                string filepath = null;
                FilePath inputpath = value as FilePath;
                if (inputpath != null)
                {
                    filepath = inputpath.FullPath;
                }
                else
                {
                    string inputstr = value as string;
                    if (inputstr != null)
                    {
                        if (Path.IsPathRooted(inputstr))
                        {
                            filepath = inputstr;
                        }
                        else
                        {
                           // Plain concatenation adds no separator, so a root of "C:\data\" and
                           // "img\a.png" give "C:\data\img\a.png" only because the root already
                           // ends in one.
                           filepath = AppSession.Instance.RootPath + inputstr;
                        }
                    }
                }

                // Null, empty strings and values of any other type reach the final return null
                // without logging.
                if ((!string.IsNullOrEmpty(filepath)))
                {
                    if (System.IO.File.Exists(filepath))
                    {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri(filepath, UriKind.Absolute);
                        // OnLoad reads the whole file during EndInit, so the file is not held
                        // open; IgnoreImageCache makes an image replaced on the same path load
                        // again rather than come from the cache.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bitmap.EndInit();

                        if (bitmap.CanFreeze)
                        {
                            bitmap.Freeze();
                        }

                        return bitmap;
                    }
                    else
                    {
                       AppSession.Instance.Log.Error("Cannot find file " + filepath + ".");
                    }
                }
            }
            catch (Exception e)
            {
                  AppSession.Instance.Log.Error("Unable to create image from path " + value.ToString() + ": " + e.Message);
            }
            return null;
        }
    }
}
