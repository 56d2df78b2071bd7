/*
 * Base control for the dialogs, carrying window and button settings and switching to a style keyed
 * by its concrete type when such a resource is found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    public class ObrabexControl : Control, IConfigureHost
    {
        public bool ShowOk { get; set; }
        public bool ShowCancel { get; set; }
        public int WindowHeight { get; set; }
        public int WindowWidth { get; set; }
        public string OkText { get; set; }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The key pairs the runtime type with its name, so a ConfirmSend looks up
            // ComponentResourceKey(typeof(ConfirmSend), "ConfirmSend").
            if (TryFindResource(new ComponentResourceKey(GetType(), GetType().Name)) is Style style)
            {
                Style = style;
            }
        }
    }
}
