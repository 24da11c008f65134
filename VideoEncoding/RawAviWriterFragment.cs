/*
 * Abstract type holding no state, with only a parameterless constructor.
 */
namespace VideoEncoding
{
    internal abstract class RawAviWriterFragment
    {
        public RawAviWriterFragment()
        {

        }
    }
}
