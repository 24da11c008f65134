using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Forms = System.Windows.Forms;

namespace ICanAnimate2.View
{
    /// <summary>
    /// Shows a colour as a swatch; a click offers the system colour dialog and sets the chosen
    /// colour, opaque. Color binds two-way by default.
    /// </summary>
    public class ColorButton : Button
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorButton),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public ColorButton()
        {
            var brush = new SolidColorBrush();
            BindingOperations.SetBinding(brush, SolidColorBrush.ColorProperty, new Binding("Color") { Source = this });
            Content = new Rectangle { Width = 32, Height = 14, Fill = brush, Stroke = Brushes.Black };
        }

        protected override void OnClick()
        {
            base.OnClick();
            using (var dialog = new Forms.ColorDialog())
            {
                dialog.FullOpen = true;
                dialog.Color = System.Drawing.Color.FromArgb(Color.R, Color.G, Color.B);
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    Color = Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B);
                }
            }
        }
    }
}
