using System;
using static DirectShow.Api;

namespace VideoEncoding
{
    public static partial class Filter
    {
        /// <summary>
        /// Returns the filter's pin of the given direction at the index, counting only pins of that
        /// direction, or null when there are fewer. The caller releases the pin.
        /// </summary>
        unsafe public static IPin* GetPin(IBaseFilter* filter, Int32 index, _PinDirection direction)
        {
            IEnumPins* pins;
            if (filter->EnumPins(&pins) != S_OK)
                return null;

            IPin* pin;
            try
            {
                while (pins->Next(1, &pin, null) == S_OK)
                {
                    _PinDirection pinDirection;
                    pin->QueryDirection(&pinDirection);
                    if (pinDirection == direction && index-- == 0)
                        return pin;
                    pin->Release();
                }
            }
            finally
            {
                pins->Release();
            }
            return null;
        }
    }
}
