using System.Windows.Media;

namespace ICanAnimate2.Model
{
    public struct ChromaKeySettings
    {
        public bool Enabled { get; set; }
        public double Tolerance { get; set; }
        public double Smoothing { get; set; }
        public Color Color { get; set; }

        public static ChromaKeySettings Disabled
        {
            get { return new ChromaKeySettings { Enabled = false }; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is ChromaKeySettings)) return false;
            ChromaKeySettings other = (ChromaKeySettings)obj;
            return Enabled == other.Enabled && Tolerance == other.Tolerance && Smoothing == other.Smoothing &&
                   Color.Equals(other.Color);
        }

        public override int GetHashCode()
        {
            return Enabled.GetHashCode() ^ Tolerance.GetHashCode() ^ Smoothing.GetHashCode() ^ Color.GetHashCode();
        }
    }
}
