/*
 * Provides an attached Watermark property that shows placeholder content over a ComboBox, TextBox,
 * PasswordBox or other ItemsControl while it has no text, password or items. Setting the property
 * hooks the control's load, focus, text and item events. Each handler asks ShouldShowWatermark and
 * then adds or removes a WatermarkAdorner in the control's adorner layer. ShowWatermark keeps at
 * most one watermark adorner per control. Both show and remove do nothing when the control has no
 * adorner layer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Obrabex.ControlLibraries.Authentication.Services
{
    /// <summary>
    /// Watermark service.
    /// </summary>
    public static class WatermarkService
    {
        /// <summary>
        /// The default is null. Every change, including the first set, runs OnWatermarkChanged,
        /// which subscribes the control's events.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(object), typeof(WatermarkService), new FrameworkPropertyMetadata(null, OnWatermarkChanged));

        public static object GetWatermark(DependencyObject d)
        {
            return d.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject d, object value)
        {
            d.SetValue(WatermarkProperty, value);
        }

        /// <summary>
        /// Maps each ItemContainerGenerator to its ItemsControl, because ItemsChanged is raised
        /// with the generator as sender.
        /// </summary>
        private static readonly Dictionary<object, ItemsControl> ItemsControls = new Dictionary<object, ItemsControl>();

        /// <summary>
        /// Assumes the target is a Control; the cast throws otherwise. Losing focus can only add
        /// the watermark back when the control is empty. Gaining focus or editing text can also
        /// remove it.
        /// </summary>
        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (Control)d;

            c.Loaded += Control_Loaded;

            if (d is ComboBox)
            {
                c.GotKeyboardFocus += Control_GotKeyboardFocus;
                c.LostKeyboardFocus += Control_Loaded;
            }
            else if (d is TextBox)
            {
                c.GotKeyboardFocus += Control_GotKeyboardFocus;
                c.LostKeyboardFocus += Control_Loaded;
                ((TextBox)c).TextChanged += Control_GotKeyboardFocus;
            }
            else if (d is PasswordBox)
            {
                c.GotKeyboardFocus += Control_GotKeyboardFocus;
                c.LostKeyboardFocus += Control_Loaded;
                ((PasswordBox)c).PasswordChanged += Control_GotKeyboardFocus;
            }

            var i = d as ItemsControl;
            if (i != null && !(i is ComboBox))
            {
                i.ItemContainerGenerator.ItemsChanged += ItemsChanged;
                // The indexer overwrites an existing entry, for example when the watermark is set
                // again.
                ItemsControls[i.ItemContainerGenerator] = i;

                //for itemssource binding notification
                var dpd = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, i.GetType());
                // Replacing ItemsSource on the control calls ItemsSourceChanged.
                dpd.AddValueChanged(i, ItemsSourceChanged);
            }
        }

        private static void Control_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            var c = (Control)sender;
            if (ShouldShowWatermark(c))
            {
                ShowWatermark(c);
            }
            else
            {
                RemoveWatermark(c);
            }
        }

        /// <summary>
        /// Shows the watermark when the control is empty but never removes one. It also handles
        /// LostKeyboardFocus.
        /// </summary>
        private static void Control_Loaded(object sender, RoutedEventArgs e)
        {
            var c = (Control)sender;
            if (ShouldShowWatermark(c))
            {
                ShowWatermark(c);
            }
        }

        /// <summary>
        /// A null ItemsSource always shows the watermark, without checking Items.
        /// </summary>
        private static void ItemsSourceChanged(object sender, System.EventArgs e)
        {
            var c = (ItemsControl)sender;
            if (c.ItemsSource != null)
            {
                if (ShouldShowWatermark(c))
                {
                    ShowWatermark(c);
                }
                else
                {
                    RemoveWatermark(c);
                }
            }
            else
            {
                ShowWatermark(c);
            }
        }

        /// <summary>
        /// Generators missing from the map have no registered control and are ignored.
        /// </summary>
        private static void ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            if (ItemsControls.TryGetValue(sender, out var c))
            {
                if (ShouldShowWatermark(c))
                {
                    ShowWatermark(c);
                }
                else
                {
                    RemoveWatermark(c);
                }
            }
        }

        private static void RemoveWatermark(UIElement control)
        {
            var layer = AdornerLayer.GetAdornerLayer(control);

            // layer could be null if control is no longer in the visual tree
            if (layer == null) return;

            var adorners = layer.GetAdorners(control);
            if (adorners == null) return;

            foreach (var a in adorners)
            {
                if (a is WatermarkAdorner)
                {
                    // Each watermark adorner is hidden first and then removed from the layer.
                    a.Visibility = Visibility.Hidden;
                    layer.Remove(a);
                }
            }
        }

        private static void ShowWatermark(Control control)
        {
            var layer = AdornerLayer.GetAdornerLayer(control);

            // layer could be null if control is no longer in the visual tree
            if (layer == null) return;

            var adorners = layer.GetAdorners(control);
            if (adorners != null)
            {
                foreach (var a in adorners)
                {
                    if (a is WatermarkAdorner) return;
                }
            }

            layer.Add(new WatermarkAdorner(control, GetWatermark(control)));
        }

        /// <summary>
        /// Unrecognised control types never show a watermark. A TextBoxBase that is not a TextBox
        /// gives false, because the null-conditional comparison with an empty string fails.
        /// </summary>
        private static bool ShouldShowWatermark(Control c)
        {
            if (c is ComboBox cob)
            {
                return cob.Text == string.Empty;
            }
            else if (c is TextBoxBase)
            {
                return (c as TextBox)?.Text == string.Empty;
            }
            else if (c is PasswordBox)
            {
                return (c as PasswordBox)?.Password == string.Empty;
            }

            return c is ItemsControl ic && ic.Items.Count == 0;
        }
    }
}
