// Stand-in for CommunityToolkit.WinUI.UI 7.x AttachedShadowBase / AttachedDropShadow / Effects.Shadow,
// which no registry serves. Only the members the app's XAML sets. The drop shadow is a plain stand-in:
// the element that receives Effects.Shadow gets a WinUI ThemeShadow raised by BlurRadius, which draws
// where WinUI draws theme shadows (popups); Color, Offset and CastTo are kept but not composed.
using System.Numerics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace CommunityToolkit.WinUI.UI
{
    public abstract class AttachedShadowBase : DependencyObject
    {
        public static readonly DependencyProperty BlurRadiusProperty =
            DependencyProperty.Register(nameof(BlurRadius), typeof(double), typeof(AttachedShadowBase), new PropertyMetadata(12d));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register(nameof(Opacity), typeof(double), typeof(AttachedShadowBase), new PropertyMetadata(1d));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register(nameof(Offset), typeof(string), typeof(AttachedShadowBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(nameof(Color), typeof(Windows.UI.Color), typeof(AttachedShadowBase), new PropertyMetadata(Microsoft.UI.Colors.Black));

        public double BlurRadius
        {
            get => (double)GetValue(BlurRadiusProperty);
            set => SetValue(BlurRadiusProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        /// <summary>"x", "x,y" or "x,y,z", as in the toolkit.</summary>
        public string Offset
        {
            get => (string)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        public Windows.UI.Color Color
        {
            get => (Windows.UI.Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        internal void ConnectElement(UIElement element)
        {
            element.Shadow = new ThemeShadow();
            element.Translation = new Vector3(element.Translation.X, element.Translation.Y, (float)(BlurRadius * 4 * Opacity));
        }

        internal static void DisconnectElement(UIElement element)
        {
            element.Shadow = null;
            element.Translation = new Vector3(element.Translation.X, element.Translation.Y, 0);
        }
    }

    public class AttachedDropShadow : AttachedShadowBase
    {
        public static readonly DependencyProperty CastToProperty =
            DependencyProperty.Register(nameof(CastTo), typeof(UIElement), typeof(AttachedDropShadow), new PropertyMetadata(null));

        /// <summary>The element the toolkit draws the shadow on.</summary>
        public UIElement CastTo
        {
            get => (UIElement)GetValue(CastToProperty);
            set => SetValue(CastToProperty, value);
        }
    }

    public static class Effects
    {
        public static readonly DependencyProperty ShadowProperty =
            DependencyProperty.RegisterAttached("Shadow", typeof(AttachedShadowBase), typeof(Effects), new PropertyMetadata(null, OnShadowChanged));

        public static AttachedShadowBase GetShadow(FrameworkElement obj) => (AttachedShadowBase)obj.GetValue(ShadowProperty);

        public static void SetShadow(FrameworkElement obj, AttachedShadowBase value) => obj.SetValue(ShadowProperty, value);

        private static void OnShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            if (e.NewValue is AttachedShadowBase shadow)
                shadow.ConnectElement(element);
            else
                AttachedShadowBase.DisconnectElement(element);
        }
    }
}
