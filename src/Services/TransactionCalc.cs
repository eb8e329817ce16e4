namespace ZenreVo.Services
{
    /// <summary>
    /// Tax of an order line: the discount (a percentage) comes off the amount, the tax percentage
    /// is taken of what is left.
    /// </summary>
    public static class TransactionCalc
    {
        public static decimal GetGST(decimal amount, decimal discount, decimal taxPercentage)
        {
            return (amount - amount * discount / 100) * taxPercentage / 100;
        }

        public static decimal GetTotalGST(decimal amount, decimal discount, decimal taxPercentage)
        {
            return amount - amount * discount / 100 + GetGST(amount, discount, taxPercentage);
        }
    }
}
