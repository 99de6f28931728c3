/*
 * Holds one internal decimal, 10000, readable without any instance.
 */
namespace VelneNo
{
    public static class MOMPublicVar
    {
        internal static readonly decimal StkPriceDecimal = 10000m;   //StkPriceDecimal
    }
}
