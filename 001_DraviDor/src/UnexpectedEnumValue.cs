/*
 * Builds an exception whose message names the value and its type, for example "Value Crossfade of
 * enum TransitionType is not supported". T is not restricted to enums.
 */
namespace DraviDor
{
    public static class UnexpectedEnumValue
    {
        public static UnexpectedEnumValueException<T> Exception<T>(T value)
        {
            return new UnexpectedEnumValueException<T>(value);
        }
    }

    public class UnexpectedEnumValueException<T> : System.Exception
    {
        public UnexpectedEnumValueException(T value)
            : base("Value " + value + " of enum " + typeof(T).Name + " is not supported")
        {
        }
    }
}
