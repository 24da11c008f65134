using System.Windows;
using System.Windows.Media;

namespace ICanAnimate2.Model
{
    public static class DrawingDefaults
    {
        public const int DefaultLength = 12;
        public static readonly PathObject DefaultTemplateObject;
        public static readonly TextObject DefaultTemplateTextObject;

        static DrawingDefaults()
        {
            DefaultTemplateObject = new PathObject();
            DefaultTemplateObject.HasLine.Current = true;
            DefaultTemplateObject.LineWidth.Current = 1;
            DefaultTemplateObject.LineColor.Current = Colors.Black;
            DefaultTemplateObject.FillType.Current = FillType.Color;
            DefaultTemplateObject.FillColor.Current = Colors.White;

            DefaultTemplateTextObject = new TextObject();
            DefaultTemplateTextObject.HasLine.Current = false;
            DefaultTemplateTextObject.LineWidth.Current = 1;
            DefaultTemplateTextObject.LineColor.Current = Colors.White;
            DefaultTemplateTextObject.FillType.Current = FillType.Color;
            DefaultTemplateTextObject.FillColor.Current = Colors.Black;
        }
    }
}
