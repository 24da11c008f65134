/*
 * Abstract base with only a parameterless constructor and no state.
 */
using System.Windows;
using System.Windows.Controls;

namespace VideoEncoding
{
    internal abstract class AsfWriterFragment
    {
        unsafe public AsfWriterFragment()
        {

        }
    }
}
