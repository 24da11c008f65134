/*
 * Returns a filter's input or output pin at a given index by calling GetPin with a fixed pin
 * direction.
 */
using System;

namespace VideoEncoding
{
    public static partial class Filter
    {
        unsafe public static IPin* GetInputPin(IBaseFilter* filter, Int32 index)
        {
            return Filter.GetPin(filter, index, _PinDirection.PINDIR_INPUT);
        }

        unsafe public static IPin* GetOutputPin(IBaseFilter *filter, Int32 index)
        {
            return Filter.GetPin(filter, index, _PinDirection.PINDIR_OUTPUT);
        }
    }
}
