using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ElbeTor.AllaRo.UI.Common.AttachedProperties
{
    public class BrowserBehavior
    {
        /// <summary>
        /// Setting Html on a WebBrowser loads that string as the page, then restyles the body once
        /// it has loaded.
        /// </summary>
        public readonly static DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached("Html", typeof(string), typeof(BrowserBehavior), new PropertyMetadata(new PropertyChangedCallback(OnHtmlPropertyChanged)));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        private static void OnHtmlPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser d = dependencyObject as WebBrowser;
            // Only WebBrowser targets react; on any other element the value is stored but nothing
            // is shown.
            if (d != null)
            {
                // A null or non-string value loads an empty page rather than throwing.
                d.NavigateToString(e.NewValue as string ?? "");
                // The styles are applied in Navigated because document.body exists only after the
                // string has loaded; calling InvokeScript earlier has no document to act on.
                // The handler removes itself after the one navigation it waits for, so handlers do
                // not pile up when the value changes again.
                NavigatedEventHandler styleBody = null;
                styleBody = delegate
                {
                    d.Navigated -= styleBody;
                    d.InvokeScript("eval", new object[] { "document.body.style.fontSize='13px'; document.body.style.fontFamily='微软雅黑'; document.body.style.color='#0c2234';", "" });
                    d.InvokeScript("eval", new object[] { "", "" });
                };
                d.Navigated += styleBody;
            }
        }

        /// <summary>
        /// Works like Html but with a relative 0.9em font and a lighter grey, for body text.
        /// </summary>
        public readonly static DependencyProperty HtmlBodyProperty = DependencyProperty.RegisterAttached("HtmlBody", typeof(string), typeof(BrowserBehavior), new PropertyMetadata(new PropertyChangedCallback(OnHtmlBodyPropertyChanged)));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtmlBody(WebBrowser d)
        {
            return (string)d.GetValue(HtmlBodyProperty);
        }

        public static void SetHtmlBody(WebBrowser d, string value)
        {
            d.SetValue(HtmlBodyProperty, value);
        }

        private static void OnHtmlBodyPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser d = dependencyObject as WebBrowser;
            if (d != null)
            {
                // A null value becomes an empty page, as with Html.
                d.NavigateToString(e.NewValue as string ?? "");
                // The handler removes itself after the one navigation it waits for, so handlers do
                // not pile up when the value changes again.
                NavigatedEventHandler styleBody = null;
                styleBody = delegate
                {
                    d.Navigated -= styleBody;
                    d.InvokeScript("eval", new object[] { "document.body.style.fontSize='0.9em'; document.body.style.fontFamily='微软雅黑'; document.body.style.color='#8c959e';", "" });
                    d.InvokeScript("eval", new object[] { "", "" });
                };
                d.Navigated += styleBody;
            }
        }
    }
}
