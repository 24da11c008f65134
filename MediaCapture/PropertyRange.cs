namespace MediaCapture
{
    /// <summary>
    /// The values a device property takes; the default instance is an unsupported property.
    /// </summary>
    public struct PropertyRange
    {
        public PropertyRange(int minimum, int maximum, int steppingDelta, int defaultValue, bool canBeAuto)
        {
            IsSupported = true;
            Minimum = minimum;
            Maximum = maximum;
            SteppingDelta = steppingDelta;
            Default = defaultValue;
            CanBeAuto = canBeAuto;
        }

        public bool IsSupported { get; private set; }

        public bool CanBeAuto { get; private set; }

        public int Minimum { get; private set; }

        public int Maximum { get; private set; }

        public int SteppingDelta { get; private set; }

        public int Default { get; private set; }
    }
}
