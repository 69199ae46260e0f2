// Stand-in for the maker's framework: a value passed by reference (a handler can change it).
namespace Common.Core.Types
{
    public class Boxed<T>
    {
        public Boxed(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public static explicit operator Boxed<T>(T value)
        {
            return new Boxed<T>(value);
        }

        public static explicit operator T(Boxed<T> boxed)
        {
            return boxed.Value;
        }
    }
}
