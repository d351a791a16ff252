using System;
using System.IO;
using System.Linq;
using System.Text;
using MobileDatabase;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// Who the handheld offers for login (MobileDownload.GetEmployeesWhoCanLogin), from the employees'
    /// trailing login fields: inactive, call centre, cross-dock today, level, home warehouse today,
    /// login warehouses.
    /// </summary>
    public class LoginListTests : IDisposable
    {
        const string T = "\t", L = "\n", F = "\f";

        readonly string _path = Path.Combine(Path.GetTempPath(), "ralteVanLogin_" + Guid.NewGuid().ToString("N") + ".dat");

        public void Dispose()
        {
            File.Delete(_path);
        }

        /// <summary>
        /// An employee row whose 22 fields after the name are empty, then the login fields.
        /// </summary>
        static string Employee(int nid, string inactive, string callCenter, string level, string homeToday, string whses)
        {
            return nid + T + "E" + nid + T + "Employee " + nid + string.Concat(Enumerable.Repeat(T, 22))
                + T + inactive + T + callCenter + T + "0" + T + level + T + homeToday + T + whses + L;
        }

        [Fact]
        public void LoginListFollowsTheEmployeesLoginFields()
        {
            string text = "SollevikMobileDatabase" + L + F
                + "2024-01-15 05:00:00" + T + "2024-01-15 05:01:00" + T + "SRV1" + T + "DEMO_DB" + T + "3" + T + "8" + T + "1" + L + F
                + "Handhelds" + T + "1" + T + "1" + T + "1" + L
                + "Employees" + T + "2" + T + "2" + T + "6" + L
                + "Warehouses" + T + "8" + T + "3" + T + "1" + L + F
                + "RecNid" + T + "RecKey" + T + "RecName" + L
                + "1" + T + "HH01" + T + "Route 1 handheld" + T + "0101" + T + "1" + T + "1" + L
                + Employee(1, "0", "0", "0", "1", "1")   // plain: home warehouse today, may log in at 1
                + Employee(2, "1", "1", "0", "1", "1")   // inactive, even though call centre
                + Employee(3, "0", "1", "1", "0", "")    // call centre, even at no access and not at home
                + Employee(4, "0", "0", "1", "1", "1")   // no access
                + Employee(5, "0", "0", "0", "0", "1")   // not at home today, login warehouse known
                + Employee(6, "0", "0", "0", "1", "2")   // at home today, login warehouse unknown
                + "1" + T + "MAIN" + T + "Main warehouse" + L + F;
            File.WriteAllBytes(_path, new UTF8Encoding(false).GetBytes(text));

            MobileDownload download = MobileDownload.LoadFromZippedOrUnzippedFile(_path);

            Assert.Equal(new[] { 1, 3, 6 }, download.GetEmployeesWhoCanLogin(false).Select(x => x.RecNid).OrderBy(x => x));
            Assert.Equal(new[] { 1, 3, 5 }, download.GetEmployeesWhoCanLogin(true).Select(x => x.RecNid).OrderBy(x => x));
        }
    }
}
