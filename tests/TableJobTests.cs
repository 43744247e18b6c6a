/*
 * Tests the GetData jobs that read single tables or simple joins, each against a freshly rebuilt
 * database holding only the rows the test inserts. Most tests put a matching row beside decoys
 * such as another id, an ended or future validity range, an inactive flag or another language, so
 * each assertion shows which filter the job applies. Rows meant to be current today run from
 * TestDatabase's Past to its Future.
 */
using SoldeVex.Mobile.Element;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static SoldeVex.Mobile.Tests.TestDatabase;

namespace SoldeVex.Mobile.Tests
{
    /// <summary>
    /// The jobs of GetData that read tables through IDatabase.GetData.
    /// </summary>
    public class TableJobTests
    {
        private readonly GetData jobs = GetData.Instance;

        public TableJobTests()
        {
            // Runs before every test, because xUnit creates a new instance per test.
            Reset();
        }

        [Fact]
        public void GetDataFileGivesTheNamedFileWithItsBytes()
        {
            Insert("SFILECATALOG", new { Id = "1", FileName = "a.png", FileData = new byte[] { 1 } });
            Insert("SFILECATALOG", new { Id = "2", FileName = "b.png", FileData = new byte[] { 2, 3 } });

            // Assert.Single shows that the FileName filter drops the other catalogue row.
            Dictionary<string, object> file = Assert.Single(jobs.GetDataFile("b.png"));

            // The Id comes back as text and FileData as exactly the stored bytes.
            Assert.Equal("2", file["Id"]);
            Assert.Equal(new byte[] { 2, 3 }, file["FileData"]);
        }

        [Fact]
        public void GetMaxIdFileComparesNumericIdsAsNumbersAndOthersAsText()
        {
            // Compared as text, "9" would outrank "12", so the expected "12" shows that
            // all-numeric ids are compared as numbers.
            foreach (string id in new[] { "9", "12", "7" })
                Insert("SFILECATALOG", new { Id = id, FileName = id + ".png" });
            Assert.Equal("12", jobs.GetMaxIdFile("SFILECATALOG"));

            // Once a non-numeric id is present the comparison becomes textual, and "F001" sorts
            // after every digit-led id.
            Insert("SFILECATALOG", new { Id = "F001", FileName = "f.png" });
            Assert.Equal("F001", jobs.GetMaxIdFile("SFILECATALOG"));
        }

        [Fact]
        public void GetMailUserGivesTheCurrentAddressOfTheMailType()
        {
            // This parameter row names the communication type that counts as mail.
            Insert("PCMEPGENPARAM", new { Parameter = "MAILCOMMUNICATION", Value1 = "0010" });
            // An ended row of the mail type and a current row of another type are decoys; only the
            // current row of the mail type may be returned.
            Insert("PHRPA0012", new { EmployeeID = "E1", StartDate = "19990101", EndDate = "19991231", CommunicationType = "0010", CommunicationDescription = "old@example.com" });
            Insert("PHRPA0012", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, CommunicationType = "0020", CommunicationDescription = "0812345" });
            Insert("PHRPA0012", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, CommunicationType = "0010", CommunicationDescription = "ann@example.com" });

            Assert.Equal("ann@example.com", jobs.GetMailUser("E1"));
            // An employee with no communication rows yields empty text, not null.
            Assert.Equal("", jobs.GetMailUser("E2"));
        }

        [Fact]
        public void GetMailUserIsBlankWithoutTheMailParameter()
        {
            // Without the MAILCOMMUNICATION parameter no type counts as mail, so even a current
            // row gives blank.
            Insert("PHRPA0012", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, CommunicationType = "0004", CommunicationDescription = "ann@example.com" });

            Assert.Equal("", jobs.GetMailUser("E1"));
        }

        [Fact]
        public void GetmenuGivesTheActiveMenus()
        {
            Insert("SMENUMOBILE", new { MenuId = "LEAVE", Active = "1", Sequence = 2 });
            Insert("SMENUMOBILE", new { MenuId = "OLD", Active = "0", Sequence = 1 });

            // Getmenu wraps its rows in the result's data; only rows with Active "1" appear.
            var menu = (IEnumerable<Dictionary<string, object>>)jobs.Getmenu().data;

            Assert.Equal(new object[] { "LEAVE" }, menu.Select(m => m["MenuId"]));
        }

        [Fact]
        public void GetmenuMobileGivesTheActiveMenusBySequence()
        {
            Insert("SMENUMOBILE", new { MenuId = "PAYSLIP", Active = "1", Sequence = 3 });
            Insert("SMENUMOBILE", new { MenuId = "LEAVE", Active = "1", Sequence = 1 });
            Insert("SMENUMOBILE", new { MenuId = "OLD", Active = "0", Sequence = 0 });
            Insert("SMENUMOBILE", new { MenuId = "TIME", Active = "1", Sequence = 2 });

            // Inactive OLD is excluded and the rest sort by ascending Sequence, not insertion
            // order.
            Assert.Equal(new object[] { "LEAVE", "TIME", "PAYSLIP" }, jobs.GetmenuMobile().Select(m => m["MenuId"]));
        }

        [Fact]
        public void GetRunTaskGivesTheLastTaskOfTheRequest()
        {
            // RegID 5 has steps 1 and 2; RegID 6's larger Sequence 9 must not leak into the answer
            // for 5.
            Insert("PCMWFRUNTASK", new { RegID = 5, Sequence = 1 });
            Insert("PCMWFRUNTASK", new { RegID = 5, Sequence = 2 });
            Insert("PCMWFRUNTASK", new { RegID = 6, Sequence = 9 });

            // The highest Sequence of the request comes back as text.
            Assert.Equal("2", jobs.GetRunTask("5"));
        }

        [Fact]
        public void GetBizFlowIDGivesTheFlowOfTheProcess()
        {
            Insert("PCMWFDEFBIZPROC", new { BizProcessID = "LEAVE", BizFlowID = "FLOWLV" });
            Insert("PCMWFDEFBIZPROC", new { BizProcessID = "TRIP", BizFlowID = "FLOWTR" });

            // Only the row of the given business process counts; TRIP's flow is a decoy.
            Assert.Equal("FLOWLV", jobs.GetBizFlowID("LEAVE"));
        }

        [Fact]
        public void GetPYControlGivesTheStatusOfThePayrollGroupOnTheDate()
        {
            // E1 was in payroll group G1 for one year and in G2 afterwards. The query date falls
            // inside the G1 record, so the expected status is G1's, not that of the current group.
            Insert("PHRPA0002", new { EmployeeID = "E1", StartDate = "20250101", EndDate = "20251231", PayrollGroup = "G1" });
            Insert("PHRPA0002", new { EmployeeID = "E1", StartDate = "20260101", EndDate = Future, PayrollGroup = "G2" });
            Insert("PHRPYPGCTRL", new { PayrollGroup = "G1", PayrollControlStatus = "RELEASED" });
            Insert("PHRPYPGCTRL", new { PayrollGroup = "G2", PayrollControlStatus = "LOCKED" });

            Assert.Equal("RELEASED", jobs.GetPYControl("E1", "20250615"));
        }

        [Fact]
        public void GetMessageGivesTheEnglishText()
        {
            // The same message id exists in two languages; the EN text is chosen even though it
            // was inserted second.
            Insert("SMESSAGECATALOG", new { MessageId = "M001", LangId = "ID", Message = "Berhasil" });
            Insert("SMESSAGECATALOG", new { MessageId = "M001", LangId = "EN", Message = "Saved" });

            Assert.Equal("Saved", jobs.GetMessage("M001"));
        }

        [Fact]
        public void GetPaySlipPasswordIsBirthDayMonthAndCode()
        {
            Insert("PHRPA0001", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, BirthDate = "19900523" });

            // From the yyyyMMdd birth date, the day digits then the month digits give 2305, and
            // the code passed, X9, is appended.
            Assert.Equal("2305X9", jobs.GetPaySlipPassword("E1", "X9"));
        }

        [Fact]
        public void GetHistoryAttachmentGivesThePublicAttachmentsOfTheStep()
        {
            // Of three attachments only the public one of step 2 is listed. A private one of the
            // same step and a public one of step 1 are excluded.
            Insert("PCMWFRUNATTACHMENT", new { RegID = 5, Sequence = 2, FileName = "ticket.pdf", IsPrivate = "0" });
            Insert("PCMWFRUNATTACHMENT", new { RegID = 5, Sequence = 2, FileName = "salary.pdf", IsPrivate = "1" });
            Insert("PCMWFRUNATTACHMENT", new { RegID = 5, Sequence = 1, FileName = "form.pdf", IsPrivate = "0" });

            Assert.Equal(new object[] { "ticket.pdf" }, jobs.GetHistoryAttachment("5", "2").Select(a => a["FileName"]));
        }

        /// <summary>
        /// Each list job is run by name, since all four take no arguments and keep only rows valid
        /// today, differing in table and key column.
        /// </summary>
        [Theory]
        [InlineData(nameof(GetData.GetAbsenTypeByInbox), "PHRTMABSTYP", "AbsenceType")]
        [InlineData(nameof(GetData.getOfficeList), "PCMEPEMPOFF", "EmployeeOffice")]
        [InlineData(nameof(GetData.getAttendanceType), "PHRTMATTTYP", "AttendanceType")]
        [InlineData(nameof(GetData.getDayType), "PHRTMDAYTYP", "DayType")]
        public void ListJobsGiveTheRowsValidToday(string job, string table, string key)
        {
            // Three rows: one current, one that has ended, and one that starts far in the future.
            // Only the current one may be returned.
            Insert(table, new Dictionary<string, object> { { key, "NOW" }, { "StartDate", Past }, { "EndDate", Future } });
            Insert(table, new Dictionary<string, object> { { key, "ENDED" }, { "StartDate", "19990101" }, { "EndDate", "19991231" } });
            Insert(table, new Dictionary<string, object> { { key, "LATER" }, { "StartDate", "99990101" }, { "EndDate", Future } });

            // GetMethod finds the public job by name, and Invoke with null arguments calls it on
            // the shared instance.
            var rows = (List<Dictionary<string, object>>)typeof(GetData).GetMethod(job).Invoke(jobs, null);

            Assert.Equal(new object[] { "NOW" }, rows.Select(r => r[key]));
        }
    }
}
