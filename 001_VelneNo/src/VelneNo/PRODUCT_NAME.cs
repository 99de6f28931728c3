/*
 * Holds a product's full and short names as two public strings.
 */
namespace VelneNo
{
    /// <summary>
    /// 產品名稱
    /// </summary>
    public class PRODUCT_NAME
    {
        public PRODUCT_NAME() { }
        public string full_name;
        public string short_name;
    }
}
