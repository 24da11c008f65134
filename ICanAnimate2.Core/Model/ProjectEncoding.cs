using System;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// The text forms of project settings in project.xml.
    /// </summary>
    public static class ProjectEncoding
    {
        public static string EncodeAspect(AspectRatio aspectRatio)
        {
            return aspectRatio.ToString();
        }

        /// <summary>
        /// Throws on a name that is no AspectRatio.
        /// </summary>
        public static AspectRatio DecodeAspect(string text)
        {
            return (AspectRatio)Enum.Parse(typeof(AspectRatio), text);
        }
    }
}
