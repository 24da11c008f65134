/*
 * A success-or-error pair: TryValue.Result and TryValue.Error build a Try with Success set and the
 * unused side left at its default, so callers check Success before reading Result or Error.
 */
namespace ICanAnimate2
{
    public static class TryValue
    {
        public static Try<T, E> Result<T, E>(T result)
        {
            return new Try<T, E>(true, result, default(E));
        }

        public static Try<T, E> Error<T, E>(E error)
        {
            return new Try<T, E>(false, default(T), error);
        }
    }

    public class Try<T, E>
    {
        public bool Success { get; private set; }
        public T Result { get; private set; }
        public E Error { get; private set; }

        public Try(bool success, T result, E error)
        {
            Success = success;
            Result = result;
            Error = error;
        }
    }
}
