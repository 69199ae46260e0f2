namespace DriversInstaller
{
    /// <summary>
    /// One kind of installation failure, told to listeners by its code.
    /// </summary>
    public sealed class Error
    {
        public Error(int code)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }
}
