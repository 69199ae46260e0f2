namespace Support
{
    public static class Const
    {
        /// <summary>
        /// Process name of the local help viewer; while it runs the autoplay window offers no Facebook popup.
        /// </summary>
        public const string Localhelp = "Localhelp";
    }
}
