/*
 * Shows a string as a row of text blocks in ContentPanel: each time Text changes, ProcessLinks
 * splits it at every brace-and-single-digit placeholder, and TextChanged rebuilds the panel from
 * the result. Each plain fragment is followed by an underlined, hand-cursor block that shows the
 * matched placeholder. A left-button press on any such block raises the single Click event through
 * InvokeClick. LinkColor is read only while the blocks are built, so a later LinkColor change
 * keeps existing links in their old colour until Text changes again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace ElbeTor.AllaRo.UI.Common.Controls
{
    /// <summary>
    /// LabelWithLink.xaml 的交互逻辑
    /// </summary>
    public partial class LabelWithLink : UserControl
    {
        public LabelWithLink()
        {
            InitializeComponent();
        }

        #region 事件处理

        /// <summary>
        /// Click Event
        /// </summary>
        public event MouseButtonEventHandler Click;

        /// <summary>
        /// Click事件发生
        /// </summary>
        public void InvokeClick(MouseButtonEventArgs e)
        {
            // With no subscribers Click is null, and raising it without this check would throw a
            // NullReferenceException.
            if (this.Click != null)
            {
                this.Click(this, e);
            }
        }

        #endregion

        #region 属性
        /// <summary>
        /// 文本
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register("Text",
            typeof(string), typeof(LabelWithLink),
            new PropertyMetadata(string.Empty, TextChanged));

        /// <summary>
        /// 文本
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// 链接颜色
        /// </summary>
        public static readonly DependencyProperty LinkColorProperty
            = DependencyProperty.Register("LinkColor", typeof(Brush),
            typeof(LabelWithLink), new PropertyMetadata(
                new BrushConverter().ConvertFromString("#039BE5")));

        /// <summary>
        /// 链接颜色
        /// </summary>
        public Brush LinkColor
        {
            get { return (Brush)GetValue(LinkColorProperty); }
            set { SetValue(LinkColorProperty, value); }
        }

        #endregion

        /// <summary>
        /// 文本改变
        /// </summary>
        private static void TextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            LabelWithLink lwl = dependencyObject as LabelWithLink;
            if (lwl != null)
            {
                // Each Text change rebuilds every child from scratch, so the old blocks must be
                // removed first.
                lwl.ContentPanel.Children.Clear();
                // A null Text shows nothing, as an empty one does.
                string s = (string)dependencyPropertyChangedEventArgs.NewValue ?? string.Empty;
                List<string> links = new List<string>();
                List<string> fragments = new List<string>();
                LabelWithLink.ProcessLinks(s, links, fragments);
                // For each link, the text before it is added first, so fragments[i] is the text in
                // front of links[i]; ProcessLinks leaves one more fragment than links, so the
                // index stays in range.
                for (int i = 0; i < links.Count; i++)
                {
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = fragments[i];
                    lwl.ContentPanel.Children.Add(textBlock);
                    TextBlock linkBlock = new TextBlock();
                    linkBlock.Text = links[i];
                    linkBlock.Cursor = System.Windows.Input.Cursors.Hand;
                    linkBlock.TextDecorations = TextDecorations.Underline;
                    linkBlock.Foreground = lwl.LinkColor;
                    linkBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    // The sender passed to Click is the control, not the block that was pressed,
                    // so all links share one event.
                    linkBlock.PreviewMouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e)
                    {
                        lwl.InvokeClick(e);
                    };
                    lwl.ContentPanel.Children.Add(linkBlock);
                }
                // After ProcessLinks this always holds; the text after the last placeholder is
                // added only when it has non-whitespace content, while earlier fragments are added
                // even when empty.
                if (fragments.Count > links.Count)
                {
                    string tail = fragments[fragments.Count - 1];
                    if (!string.IsNullOrWhiteSpace(tail))
                    {
                        TextBlock tailBlock = new TextBlock();
                        tailBlock.Text = tail;
                        tailBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                        lwl.ContentPanel.Children.Add(tailBlock);
                    }
                }
            }
        }
        /// <summary>
        /// Appends to the given lists without clearing them, so callers must pass empty lists to
        /// keep links and fragments index-aligned. For a fresh pair of lists, fragments ends up
        /// with links.Count + 1 entries.
        /// </summary>
        public static void ProcessLinks(string aboutText, List<string> links, List<string> fragments)
        {
            // Regex.Matches throws on a null string, so TextChanged turns null into an empty
            // string first.
            MatchCollection matches = new Regex(LabelWithLink.REGEX).Matches(aboutText);
            // cutLength counts characters already cut from the front, so match.Index, relative
            // to the original string, maps into the shortened remainder.
            int cutLength = 0;
            foreach (Match match in matches)
            {
                string placeholder = match.Groups[0].Value;
                // Group 1 spans the whole pattern, so the link text is the placeholder itself, for
                // example "{0}".
                links.Add(match.Groups[1].Value);
                string fragment = aboutText.Substring(0, match.Index - cutLength);
                fragments.Add(fragment);
                aboutText = aboutText.Substring(match.Index - cutLength + placeholder.Length);
                // Example "Go {0} now {1}.": first match at 3 gives fragment "Go " and cutLength 6;
                // second at 11-6=5 gives " now " and cutLength 14; the final fragment is ".".
                cutLength += fragment.Length + placeholder.Length;
            }
            fragments.Add(aboutText);
        }
        #region Strings
        /// <summary>
        /// Strings
        /// </summary>
        private const string REGEX = "([\\{][\\d][\\}])";
        #endregion
    }
}
