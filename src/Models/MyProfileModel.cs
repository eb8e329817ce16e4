namespace ZenreVo.Models
{
    public class MyProfileModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public long? Mobile { get; set; }
        public string CompanyNames { get; set; }
        public string Divisions { get; set; }
        public string ReportingTo { get; set; }
        public string HQ { get; set; }
        string allCompanyNames;

        public string AllCompanyNames
        {
            get
            {
                // Each character is prepended along with a separator, so the order comes out
                // reversed. For example, "AB" gives "B  |  A  |  " on the first read. The field
                // keeps its value between reads, so each later read extends it.
                string x = CompanyNames;

                foreach (char i in x)
                {
                    allCompanyNames = i + "  |  " + allCompanyNames;
                }
                return allCompanyNames;
            }
        }

        string allDivisions;
        public string AllDivisions
        {
            get
            {
                // Built the same way as AllCompanyNames, one character at a time with the order
                // reversed.
                string x = Divisions;

                foreach (char i in x)
                {
                    allDivisions = i + "  |  " + allDivisions;
                }
                return allDivisions;
            }
        }

    }
}
