namespace Tobii
{
    /// <summary>
    /// A bool that a coroutine sets for its caller, which keeps a reference to it.
    /// </summary>
    public class ReferenceBool
    {
        public bool Value;

        public ReferenceBool(bool value)
        {
            Value = value;
        }
    }
}
