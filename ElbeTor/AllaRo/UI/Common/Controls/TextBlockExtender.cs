/*
 * Adds an attached TextForInlines property for TextBlock. Each new value is wrapped in a Span,
 * parsed as XAML with the presentation namespace as default, and the parsed Span replaces the
 * block's inlines. Text that fails to parse is shown as plain text instead. Values set on anything
 * other than a TextBlock are stored but have no effect.
 */
namespace ElbeTor.AllaRo.UI.Common.Controls
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;

    public class TextBlockExtender
    {
        public static readonly DependencyProperty TextForInlinesProperty = DependencyProperty.RegisterAttached("TextForInlines", typeof(string), typeof(TextBlockExtender), new PropertyMetadata(string.Empty, new PropertyChangedCallback(TextBlockExtender.OnTextForInlinesChanged)));

        public static string GetTextForInlines(DependencyObject element)
        {
            return (string)element.GetValue(TextForInlinesProperty);
        }

        private static void OnTextForInlinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = d as TextBlock;
            if (textBlock != null)
            {
                string oldText = (string)e.OldValue;
                string newText = (string)e.NewValue;
                OnTextForInlinesChanged(textBlock, oldText, newText);
            }
        }

        private static void OnTextForInlinesChanged(TextBlock tb, string oldText, string newText)
        {
            // Clearing first keeps old inlines from staying beside the new content.
            tb.Inlines.Clear();
            try
            {
                ParserContext context = new ParserContext();
                // The empty prefix makes the presentation namespace the default, so markup such as
                // <Bold> resolves without an xmlns declaration.
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                // The value is inserted unescaped, so a stray "<" or "&" makes the parse throw;
                // xml:space="preserve" keeps leading, trailing and repeated spaces.
                string xml = string.Format(@"<Span xml:space=""preserve"">{0}</Span>", newText);
                MemoryStream stream = new MemoryStream();
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(xml);
                    writer.Flush();
                    // The writer leaves the stream at its end, so it is rewound before XamlReader
                    // reads it.
                    stream.Position = 0;
                    // The parsed root is the Span written above; it is added whole.
                    Span containingElement = XamlReader.Load(stream, context) as Span;
                    if (containingElement != null)
                    {
                        tb.Inlines.Add(containingElement);
                    }
                }
            }
            catch
            {
                // Any failure falls back to showing the raw string, markup included.
                tb.Text = newText;
            }
        }

        public static void SetTextForInlines(DependencyObject element, string value)
        {
            element.SetValue(TextForInlinesProperty, value);
        }
    }
}
