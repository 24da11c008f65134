namespace MediaCapture
{
    /// <summary>
    /// The camera's picture settings, numbered as the device's video processing amplifier numbers
    /// them.
    /// </summary>
    public enum DeviceProperty
    {
        Brightness = 0,
        Contrast = 1,
        Hue = 2,
        Saturation = 3,
        Sharpness = 4,
        Gamma = 5,
        ColorEnable = 6,
        WhiteBalance = 7,
        BacklightCompensation = 8,
        Gain = 9
    }
}
