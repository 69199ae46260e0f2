// Stand-in for the maker's licensing framework: the product's description for the licence.
namespace Common.Licensing
{
    public abstract class ProductInfo
    {
        public abstract string ProductTitle { get; }
    }
}
