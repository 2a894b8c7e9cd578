/*
 * Turns a string or Uri into an ImageSource, preferring a bitmap whose file name has a "size="
 * suffix holding a bucketed scale value. FindUri splits the input into the given URI and a base
 * taken from the context's IUriContext. ConvertFrom joins these, rewrites the file name for each
 * candidate size and tries to load it. It falls back to the standard ImageSourceConverter
 * conversion when no candidate loads or the lookup is skipped.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using App;
namespace ElbeTor.AllaRo.UI.Common.Converters.TypeConverters
{
    public class DPIAwareImageSourceConverter : ImageSourceConverter
    {
        #region Ctor
        public DPIAwareImageSourceConverter()
        {

        }

        /// <summary>
        /// Holds the URI as given plus the base it is resolved against; BaseUri stays null when the
        /// given URI is absolute or no base is found.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct UriPair
        {
            internal Uri BaseUri;
            internal Uri OriginalUri;
        }

        private static DPIAwareImageSourceConverter current;
        /// <summary>
        /// Creates one shared instance on the first read and returns it afterwards.
        /// </summary>
        public static DPIAwareImageSourceConverter Current
        {
            get
            {
                if (current == null)
                    current = new DPIAwareImageSourceConverter();

                return current;
            }
        }

        /// <summary>
        /// Any value that is not a string is cast to Uri, so other types throw InvalidCastException
        /// here.
        /// </summary>
        private static UriPair FindUri(ITypeDescriptorContext context, object value)
        {
            var uri = new UriPair();
            if (value is string)
                uri.OriginalUri = new Uri((string)value, UriKind.RelativeOrAbsolute);
            else
                uri.OriginalUri = ((Uri)value);
            
            if (!uri.OriginalUri.IsAbsoluteUri && context != null)
            {
                var uriContext = (IUriContext)context.GetService(typeof(IUriContext));
                if (uriContext != null)
                {
                    if (uriContext.BaseUri != null)
                    {
                        uri.BaseUri = uriContext.BaseUri;
                        // A relative base from the context is made absolute against the value
                        // built from the string table before it is used.
                        if (!uri.BaseUri.IsAbsoluteUri)
                        {
                            uri.BaseUri = new Uri(Holder0902.Invoke(Holder128.Invoke(StringTable.Get(4684))), uri.BaseUri);
                        }
                    }
                    else
                    {
                        uri.BaseUri = Holder0902.Invoke(Holder128.Invoke(StringTable.Get(4684)));
                    }
                }
            }

            return uri;
        }
        #endregion

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Null input fails at once through the base class's conversion exception.
            if (value == null) throw GetConvertFromException(value);

            if ((value is string && !string.IsNullOrEmpty((string)value)) || value is Uri)
            {
                // Multiplies the scaler's result by one table constant, divides by another and
                // snaps the product to a bucket, giving the first size to try.
                int i = ToDevicePixelInt(DpiScaler.Invoke(SingletonHolder049.Invoke()) * ConstantTable.GetInt32(1288) / ConstantTable.GetDouble(1292));
                // When the bucket equals this constant, the size lookup is skipped and the
                // standard conversion runs.
                if (i != ConstantTable.GetInt32(1300))
                {
                    UriPair uriPair = FindUri(context, value);
                    // A relative URI is resolved against the base found in the context; without a
                    // base it is used as given, by the standard conversion.
                    if (uriPair.BaseUri == null && !uriPair.OriginalUri.IsAbsoluteUri)
                        return base.ConvertFrom(context, culture, value);
                    var uriBuilder = new UriBuilder(uriPair.BaseUri == null ? uriPair.OriginalUri : new Uri(uriPair.BaseUri, uriPair.OriginalUri));
                    var path = uriBuilder.Path;
                    var fileName = Path.GetFileName(path);
                    // The directory keeps its trailing slash, so "/img/icon.png" gives "/img/",
                    // "icon" and ".png", and the candidate path becomes "/img/iconsize=<i>.png".
                    var directory = path.Substring(0, path.Length - fileName.Length);
                    var name = Path.GetFileNameWithoutExtension(fileName);
                    var extension = Path.GetExtension(fileName);
                    do
                    {
                        string[] data = { directory, name, "size=", i.ToString(), extension };
                        uriBuilder.Path = string.Concat(data);
                        try
                        {
                            // OnLoad reads the whole image in this constructor, so a missing or
                            // unreadable candidate throws here and the catch chooses the next
                            // size.
                            return new BitmapImage(uriBuilder.Uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        }
                        catch
                        {
                            // The next size is the bucket of i plus a step; if bucketing leaves i
                            // unchanged, i jumps to a fixed constant instead.
                            int imageDpi = ToDevicePixelInt(i + ConstantTable.GetInt32(1340));
                            if (imageDpi == i)
                            {
                                i = ConstantTable.GetInt32(1344);
                            }
                            else
                            {
                                i = imageDpi;
                            }
                            continue;
                        }
                    }
                    while (i != ConstantTable.GetInt32(1348));                    
                }
            }

            // Reached for empty strings, for values that are neither string nor Uri, when the
            // lookup is skipped, or after the loop ends with no candidate loaded.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Compares the input against three thresholds in order and returns the constant of the
        /// first one it does not exceed; anything above all three gets the last constant.
        /// </summary>
        private static int ToDevicePixelInt(double screenPixels)
        {
            if (screenPixels <= ConstantTable.GetDouble(1356))
            {
                return ConstantTable.GetInt32(1364);
            }
            else if (screenPixels <= ConstantTable.GetDouble(1368))
            {
                return ConstantTable.GetInt32(1376);
            }
            else if (screenPixels <= ConstantTable.GetDouble(1380))
            {
                return ConstantTable.GetInt32(1388);
            }
            return ConstantTable.GetInt32(1392);
        }

    }
}
