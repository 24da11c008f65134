/*
 * Lets the test project reach the internal recording classes.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ICanAnimate2.Tests")]
