using System.Linq;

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
                // The comma-separated names, in order, joined by a separator. For example,
                // "A, B" gives "A  |  B"; no names give "".
                string companyNames = CompanyNames ?? string.Empty;

                allCompanyNames = string.Join("  |  ", companyNames.Split(',').Select(i => i.Trim()));
                return allCompanyNames;
            }
        }

        string allDivisions;
        public string AllDivisions
        {
            get
            {
                // Built the same way as AllCompanyNames.
                string divisions = Divisions ?? string.Empty;

                allDivisions = string.Join("  |  ", divisions.Split(',').Select(i => i.Trim()));
                return allDivisions;
            }
        }

    }
}
