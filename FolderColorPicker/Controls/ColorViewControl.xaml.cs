/*
 * A WPF control that shows one ColorData. The control's name label is bound through
 * AssociatedColorData, and whenever that property changes, its AssignedColor is pushed into
 * colorizedIcon as the blend color. The Apply and Delete buttons are forwarded as ApplyInvoked and
 * RemoveInvoked, which pass the control itself, so a container can read the control's data.
 * OriginalFolderIconBitmap only holds a bitmap that is set or bound from outside.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Data;
using UserControl = System.Windows.Controls.UserControl;

namespace FolderColorPicker.Controls
{
    public sealed partial class ColorViewControl
    {
        public ColorViewControl()
        {
            InitializeComponent();

            // The binding source is this control, with a path through the dependency property, so
            // replacing AssociatedColorData also re-targets the label.
            nameLabel.SetBinding(TextBlock.TextProperty, new Binding("AssociatedColorData.Name")
            {
                Source = this,
            });
        }
        
        public static readonly DependencyProperty AssociatedColorDataProperty =
            DependencyProperty.Register(nameof(AssociatedColorData), typeof(ColorData),
                typeof(ColorViewControl), new FrameworkPropertyMetadata(null, OnAssociatedColorDataChanged));

        public static readonly DependencyProperty OriginalFolderIconBitmapProperty =
            DependencyProperty.Register(nameof(OriginalFolderIconBitmap), typeof(Bitmap),
                typeof(ColorViewControl), new FrameworkPropertyMetadata(null, null));

        public ColorData AssociatedColorData
        {
            get { return (ColorData)GetValue(AssociatedColorDataProperty); }
            set { SetValue(AssociatedColorDataProperty, value); }
        }

        /// <summary>
        /// This static callback routes the change to the instance overload and ignores senders that
        /// are not a ColorViewControl.
        /// </summary>
        public static void OnAssociatedColorDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as ColorViewControl;
            if (control == null)
            {
                return;
            }

            var newValue = (ColorData) e.NewValue;
            var oldValue = (ColorData) e.OldValue;

            control.OnAssociatedColorDataChanged(newValue, oldValue);
        }

        private void OnAssociatedColorDataChanged(ColorData newValue, ColorData oldValue)
        {
            // When there is no data, the blend color falls back to Transparent.
            colorizedIcon.BlendColor = newValue == null ? System.Drawing.Color.Transparent : newValue.AssignedColor;
        }

        public Bitmap OriginalFolderIconBitmap
        {
            get => (Bitmap) GetValue(OriginalFolderIconBitmapProperty);
            set => SetValue(OriginalFolderIconBitmapProperty, value);
        }

        /// <summary>
        /// The event passes the control itself. ColorsPanel uses it to remove the control's
        /// ColorData from its collection.
        /// </summary>
        public event Action<ColorViewControl> RemoveInvoked;

        private void InvokeRemoveInvoked()
        {
            RemoveInvoked?.Invoke(this);
        }

        /// <summary>
        /// Raised when the Apply button is clicked.
        /// </summary>
        public event Action<ColorViewControl> ApplyInvoked;

        private void InvokeApplyInvoked()
        {
            ApplyInvoked?.Invoke(this);
        }

        private void FolderApply_OnClick(object sender, RoutedEventArgs e)
        {
            InvokeApplyInvoked();
        }

        private void FolderDelete_OnClick(object sender, RoutedEventArgs e)
        {
            InvokeRemoveInvoked();
        }
    }
}
