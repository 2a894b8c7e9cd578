/*
 * Mirrors a ColorCollection as ColorViewControl children of a wrap panel. Assigning
 * AssociatedColorsCollection detaches from the old collection, builds one child per item and then
 * subscribes to CollectionChanged, which keeps the children in step as items are added, removed or
 * reset. Each child is created with handlers for its Apply and Remove events and with its bitmap
 * bound to this panel's OriginalFolderIconBitmap. An Apply request is re-raised as
 * ColorizingInvoked with the item's color. A Remove request deletes the item from the collection
 * and then raises ColorRemoved.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ColorConversion;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace FolderColorPicker.Controls
{
    public sealed partial class ColorsPanel
    {
        public ColorsPanel()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty AssociatedColorsCollectionProperty =
            DependencyProperty.Register("AssociatedColorsCollection", typeof(ColorCollection),
                typeof(ColorsPanel), new FrameworkPropertyMetadata(null, OnAssociatedColorsCollectionChanged));

        public static readonly DependencyProperty OriginalFolderIconBitmapProperty =
            DependencyProperty.Register(nameof(OriginalFolderIconBitmap), typeof(Bitmap),
                typeof(ColorsPanel), new UIPropertyMetadata(null));
        
        public ColorCollection AssociatedColorsCollection
        {
            get { return (ColorCollection) GetValue(AssociatedColorsCollectionProperty); }
            set { SetValue(AssociatedColorsCollectionProperty, value); }
        }

        public static void OnAssociatedColorsCollectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var panel = sender as ColorsPanel;
            if (panel == null)
            {
                return;
            }

            var newValue = (ColorCollection)e.NewValue;
            var oldValue = (ColorCollection)e.OldValue;

            panel.OnAssociatedColorsCollectionChanged(newValue, oldValue);
        }

        private void OnAssociatedColorsCollectionChanged(ColorCollection newValue, ColorCollection oldValue)
        {
            // Unsubscribing first means later changes to the old collection no longer edit this
            // panel's children.
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= ColorsCollection_CollectionChanged;

                // Children are cleared only when an old collection existed. A first assignment
                // adds to whatever the panel already holds.
                wrapPanel.Children.Clear();
            }

            if (newValue != null)
            {
                foreach (var colorData in newValue)
                {
                    var view = CreateColorViewControl(colorData);
                    wrapPanel.Children.Add(view);
                }

                // The handler is subscribed after the initial build, so the existing items are not
                // added twice.
                newValue.CollectionChanged += ColorsCollection_CollectionChanged;
            }
        }

        public Bitmap OriginalFolderIconBitmap
        {
            get => (Bitmap) GetValue(OriginalFolderIconBitmapProperty);
            set => SetValue(OriginalFolderIconBitmapProperty, value);
        }

        public event Action<Color> ColorizingInvoked;

        private void InvokeColorizingInvoked(Color color)
        {
            ColorizingInvoked?.Invoke(color);
        }

        /// <summary>
        /// Fires when a color is removed from the collection.
        /// </summary>
        public event Action<ColorViewControl> ColorRemoved;

        private void InvokeColorRemoved(ColorViewControl c)
        {
            ColorRemoved?.Invoke(c);
        }

        private void ColorsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // New children are appended at the end of the panel, whatever NewStartingIndex
                    // the event reports.
                    foreach (var newItem in e.NewItems)
                    {
                        var colorData = (ColorData) newItem;
                        wrapPanel.Children.Add(CreateColorViewControl(colorData));
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems)
                    {
                        var colorData = (ColorData) oldItem;
                        // The loop runs backwards, so RemoveAt does not shift children that are
                        // still to be visited. Every child whose data matches with == is removed,
                        // including duplicates.
                        for (var i = wrapPanel.Children.Count - 1; i >= 0; i--)
                        {
                            var child = wrapPanel.Children[i] as ColorViewControl;
                            if (child == null)
                            {
                                continue;
                            }

                            if (child.AssociatedColorData == colorData)
                            {
                                // Clearing the binding and detaching both handlers leaves the
                                // removed child holding no references back to this panel.
                                BindingOperations.ClearBinding(child, ColorViewControl.OriginalFolderIconBitmapProperty);

                                child.RemoveInvoked -= OnRemoveInvoked;
                                child.ApplyInvoked -= OnApplyInvoked;
                                
                                wrapPanel.Children.RemoveAt(i);
                            }
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A reset removes every ColorViewControl child and leaves any other children
                    // alone. It does not rebuild children from the collection's current items.
                    for (var i = wrapPanel.Children.Count - 1; i >= 0; i--)
                    {
                        var child = wrapPanel.Children[i] as ColorViewControl;
                        if (child == null)
                        {
                            continue;
                        }

                        BindingOperations.ClearBinding(child, ColorViewControl.OriginalFolderIconBitmapProperty);
                        
                        child.RemoveInvoked -= OnRemoveInvoked;
                        wrapPanel.Children.RemoveAt(i);
                    }

                    break;
            }
        }

        /// <summary>
        /// This is the only place children are created, so every child gets both event handlers and
        /// the bitmap binding.
        /// </summary>
        private ColorViewControl CreateColorViewControl(ColorData colorData)
        {
            var control = new ColorViewControl
            {
                AssociatedColorData = colorData
            };
            control.RemoveInvoked += OnRemoveInvoked;
            control.ApplyInvoked += OnApplyInvoked;
            // Because the binding's source is the panel, a new OriginalFolderIconBitmap set on the
            // panel reaches every child.
            control.SetBinding(ColorViewControl.OriginalFolderIconBitmapProperty,
                new Binding { Source = this, Path = new PropertyPath(nameof(OriginalFolderIconBitmap)) });

            return control;
        }

        private void OnApplyInvoked(ColorViewControl control)
        {
            // Only the child's AssignedColor is passed on, not the control or its ColorData.
            InvokeColorizingInvoked(control.AssociatedColorData.AssignedColor);
        }

        private void OnRemoveInvoked(ColorViewControl control)
        {
            // If the collection reports this removal, the Remove case of the change handler drops
            // this child before ColorRemoved is raised. Listeners then receive a control that is
            // already detached.
            AssociatedColorsCollection.Remove(control.AssociatedColorData);
            InvokeColorRemoved(control);
        }
    }
}
