namespace ZenreVo.Helper
{
    /// <summary>
    /// Names of the local collections and texts shared by several pages.
    /// </summary>
    public static class Constants
    {
        public const string MY_VISITLIST = "MyVisitList";
        public const string CHECK_IN_ADDVISIT_DATA_SYC = "CheckInAddVisitDataSync";
        public const string NEW_LEADS_Sync = "NewLeadsSync";

        public const string AddExpenses = "Add Expenses";
        public const string RemainingQuantity = "remaining quantity";
    }
}
