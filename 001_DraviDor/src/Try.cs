/*
 * Holds an outcome that is either a successful result or an error, marked by Success. TryValue
 * builds each kind and leaves the other slot at its type's default.
 */
namespace DraviDor
{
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
}
