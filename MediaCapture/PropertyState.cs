namespace MediaCapture
{
    /// <summary>
    /// A device property's value and whether the device sets it automatically.
    /// </summary>
    public struct PropertyState
    {
        public PropertyState(int value, bool isAuto)
        {
            Value = value;
            IsAuto = isAuto;
        }

        public int Value { get; private set; }

        public bool IsAuto { get; private set; }
    }
}
