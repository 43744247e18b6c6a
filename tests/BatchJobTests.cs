/*
 * Each test starts from the state TestDatabase.Reset leaves, inserts only the rows its job reads
 * through Insert, calls one job of the shared GetData.Instance, and checks the rows it returns as
 * dictionaries keyed by column name. InsertSchedule is the common fixture for the tests that rest
 * on a work schedule, and several expected numbers below follow from its pattern of WORK and OFF
 * days.
 */
using SoldeVex.Mobile.Element;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using static SoldeVex.Mobile.Tests.TestDatabase;

namespace SoldeVex.Mobile.Tests
{
    /// <summary>
    /// The jobs of GetData that run T-SQL batches and stored procedures through DbAccess.
    /// </summary>
    public class BatchJobTests
    {
        private readonly GetData jobs = GetData.Instance;

        /// <summary>
        /// xUnit builds a new instance of the class for each test case, so Reset runs before every
        /// test, including each InlineData row of the theory.
        /// </summary>
        public BatchJobTests()
        {
            Reset();
        }

        /// <summary>
        /// E1 works on schedule WS1: Monday 2 to Friday 6 March 2026 are WORK days, the weekend is OFF.
        /// </summary>
        private static void InsertSchedule()
        {
            Insert("PHRPA0025", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, WorkScheduleType = "WS1" });
            Insert("PHRTMDAYTYP", new { DayType = "N", DayTypeDescription = "Normal", StartDate = Past, EndDate = Future, StartTime = "08:00", EndTime = "17:00", Flag = "WORK" });
            Insert("PHRTMDAYTYP", new { DayType = "O", DayTypeDescription = "Off", StartDate = Past, EndDate = Future, Flag = "OFF" });
            // "2026030" + day gives an eight-digit yyyyMMdd value only for one-digit days, so the
            // loop stops at 8; days up to 6 get type N and days 7 and 8 get type O.
            for (int day = 2; day <= 8; day++)
                Insert("PHRTMWSCAL", new { WorkScheduleType = "WS1", DateSpecified = "2026030" + day, DayType = day <= 6 ? "N" : "O" });
        }

        [Fact]
        public void GetmytimeGivesTheDatabaseTime()
        {
            string date = (string)Assert.Single(jobs.Getmytime())["Date"];

            // ParseExact throws unless Date is text in exactly this pattern, so a value of another
            // type or layout fails here rather than at the range check.
            DateTime time = DateTime.ParseExact(date, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The one-minute window is measured against the local clock, so a time from another
            // zone, such as UTC on a machine with an offset, fails.
            Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GetAbsenTypeGivesFreeTypesQuotaTypesWithACurrentQuotaAndTheEssTypes()
        {
            // SICK has no quota type and QuotaDeduction N, so it is expected without any quota
            // row.
            Insert("PHRTMABSTYP", new { AbsenceType = "SICK", AbsenceTypeDesc = "Sick", QuotaDeduction = "N" });
            Insert("PHRTMABSTYP", new { AbsenceType = "ANNUAL", AbsenceTypeDesc = "Annual", AbsenceQuotaType = "Q1", QuotaDeduction = "Y" });
            Insert("PHRTMABSTYP", new { AbsenceType = "LONG", AbsenceTypeDesc = "Long service", AbsenceQuotaType = "Q2", QuotaDeduction = "Y" });
            Insert("PHRTMABSTYP", new { AbsenceType = "HAJJ", AbsenceTypeDesc = "Hajj", AbsenceQuotaType = "Q3", QuotaDeduction = "Y" });
            Insert("PHRTMQUOTYP", new { AbsenceQuotaType = "Q1", AbsenceQuotaTypeDesc = "Annual quota" });
            Insert("PHRPA0017", new { EmployeeID = "E1", AbsenceQuotaType = "Q1", StartDeduction = Past, EndDeduction = Future });
            // Q2's only quota row belongs to E2, so LONG is left out for E1.
            Insert("PHRPA0017", new { EmployeeID = "E2", AbsenceQuotaType = "Q2", StartDeduction = Past, EndDeduction = Future });
            // HAJJ has no quota row for E1; it is expected only because this row names it under
            // ESSABSTYP.
            Insert("PCMEPGENPARAM", new { Parameter = "ESSABSTYP", Value1 = "HAJJ" });

            // The sort makes the check ignore the order in which the job returns the types.
            var types = jobs.GetAbsenType("E1").Select(t => (string)t["AbsenceType"]).OrderBy(t => t);

            Assert.Equal(new[] { "ANNUAL", "HAJJ", "SICK" }, types);
        }

        [Fact]
        public void GetWorkingDayGivesTheScheduleAndDayTypeOfTheDate()
        {
            InsertSchedule();

            // Day 7 of the schedule has type O, so the description comes from the O row of
            // PHRTMDAYTYP.
            Dictionary<string, object> day = Assert.Single(jobs.GetWorkingDay("E1", "2026-03-07"));

            Assert.Equal("WS1", day["WorkScheduleType"]);
            Assert.Equal("O", day["DayType"]);
            Assert.Equal("Off", day["DayTypeDescription"]);
        }

        [Theory]
        [InlineData("ANNUAL", 5L, 5L)]
        [InlineData("SICK", 5L, 9L)]
        [InlineData("2004", 7L, 23L)]
        [InlineData("3300", 9L, 81L)]
        public void GetDurationAndRemainingByDateFromToCountsTheDaysOfTheAbsenceType(string absenceType, long taken, long remaining)
        {
            InsertSchedule();
            Insert("PHRTMABSTYP", new { AbsenceType = "ANNUAL", AbsenceQuotaType = "Q1", QuotaDeduction = "Y", OriginalQuotaVisible = "X" });
            Insert("PHRPA0017", new { EmployeeID = "E1", AbsenceQuotaType = "Q1", StartDeduction = Past, EndDeduction = Future, OriginalQuota = 12, RemainQuota = 10 });
            Insert("PHRTMABSTYP", new { AbsenceType = "SICK", QuotaDeduction = "N", LeaveQuota = "14", OriginalQuotaVisible = "X" });
            Insert("PHRTMABSTYP", new { AbsenceType = "2004", QuotaDeduction = "N", LeaveQuota = "30", OriginalQuotaVisible = "X" });
            Insert("PHRTMABSTYP", new { AbsenceType = "3300", QuotaDeduction = "N", LeaveQuota = "90", OriginalQuotaVisible = "X" });

            // The period covers days 2 to 10: five WORK days (2 to 6), two OFF days (7 and 8), and
            // two days (9 and 10) with no schedule row. The expected counts differ by type: ANNUAL
            // and SICK take 5, the WORK days; 2004 takes 7, every day with a schedule row; 3300
            // takes 9, every calendar day. Remaining is the quota minus the days taken: 10 − 5 = 5
            // for ANNUAL from RemainQuota, and from LeaveQuota 14 − 5 = 9, 30 − 7 = 23, 90 − 9 =
            // 81.
            Dictionary<string, object> duration = Assert.Single(jobs.GetDurationAndRemainingByDateFromTo(
                "E1", new DateTime(2026, 3, 2), new DateTime(2026, 3, 10), absenceType));

            Assert.Equal(taken, duration["TotalAbsenceTaken"]);
            Assert.Equal(remaining, duration["TotalRemainingQuota"]);
            Assert.Equal("X", duration["OriginalQuotaVisible"]);
        }

        [Fact]
        public void GetQutaFromToByAbsenceTypeGivesTheCurrentQuotaOfTheType()
        {
            Insert("PHRTMABSTYP", new { AbsenceType = "ANNUAL", AbsenceQuotaType = "Q1" });
            // This Q1 row has a 2020 validity and RemainQuota 0, and the Q2 row below belongs to
            // another type; the single result with 10 shows that only the current Q1 row is
            // picked.
            Insert("PHRPA0017", new { EmployeeID = "E1", AbsenceQuotaType = "Q1", StartDate = "20200101", EndDate = "20201231", OriginalQuota = 12, RemainQuota = 0 });
            Insert("PHRPA0017", new { EmployeeID = "E1", AbsenceQuotaType = "Q1", StartDate = Past, EndDate = Future, OriginalQuota = 12, RemainQuota = 10 });
            Insert("PHRPA0017", new { EmployeeID = "E1", AbsenceQuotaType = "Q2", StartDate = Past, EndDate = Future, OriginalQuota = 3, RemainQuota = 3 });

            Dictionary<string, object> quota = Assert.Single(jobs.getQutaFromToByAbsenceType("ANNUAL", "E1"));

            // Convert.ToInt32 lets the check pass whatever numeric type the column comes back as.
            Assert.Equal(10, Convert.ToInt32(quota["RemainQuota"]));
        }

        [Fact]
        public void GetTimesheetGivesTheScheduledDaysOfThePeriodWithClockTimes()
        {
            InsertSchedule();
            // This day of the month before the period is also a WORK day, and it must not appear
            // among the seven rows.
            Insert("PHRTMWSCAL", new { WorkScheduleType = "WS1", DateSpecified = "20260227", DayType = "N" });
            Insert("PHRTMCLOCK", new { EmployeeID = "E1", ClockDate = "20260303", ClockIn = "07:55", ClockOut = "17:10" });

            List<Dictionary<string, object>> days = jobs.GetTimesheet("E1", "202603").ToList();

            // Seven rows are the schedule days 2 to 8 of the period, with the row for the month
            // before left out.
            Assert.Equal(7, days.Count);
            Assert.Equal("20260302", days[0]["Date"]);
            // days[1] is day 3, the only day with a PHRTMCLOCK row.
            Assert.Equal("07:55", days[1]["ClockIn"]);
            // days[6] is day 8, type O, so its description comes from PHRTMDAYTYP.
            Assert.Equal("Off", days[6]["DayTypeDescription"]);
        }

        [Fact]
        public void GetEmployeeDataGivesTheProfileOfTheUser()
        {
            Insert("SUSERGENERALDATA", new { UserName = "ann", EmployeeID = "E1" });
            Insert("PHRPA0001", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, FullName = "Ann Lee" });
            Insert("PHRPA0002", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, CompanyID = "C1", EmployeeArea = "A1", EmployeeOffice = "O1", Position = "P1" });
            Insert("PHRPA0003", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, PayrollGrade = "G5" });
            Insert("PHRPA0015", new { EmployeeID = "E1", HiringDate = "20150301" });
            Insert("PHRPA0012", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, CommunicationType = "0004", CommunicationDescription = "ann@example.com" });
            Insert("PHRPYPGRAD", new { PayrollGrade = "G5", PayrollGradeDescription = "Grade 5" });
            Insert("PCMEPEMPAREA", new { EmployeeArea = "A1", EmployeeAreaDescription = "Jakarta" });
            Insert("PCMEPEMPOFF", new { EmployeeOffice = "O1", EmployeeOfficeDesc = "Head office" });
            Insert("PCMEPCOMPID", new { CompanyID = "C1", CompanyDescription = "Acme" });
            Insert("PHROM0001", new { ObjectClass = "P", ObjectID = "P1", StartDate = Past, EndDate = Future, ObjectDescription = "Engineer" });

            // The profile is found from the user name through SUSERGENERALDATA, and the other
            // values are looked up from E1's rows and their code tables.
            Dictionary<string, object> profile = Assert.Single(jobs.GetEmployeeData("ann"));

            // Several keys hold descriptions rather than codes: Grade, Area and Point come from
            // the code tables, and CompanyID holds the company description. Position holds the
            // PHROM0001 description of object class P. JoinDate is HiringDate "20150301" rewritten
            // as dd-MM-yyyy, giving "01-03-2015".
            Assert.Equal(new object[] { "E1", "Ann Lee", "Grade 5", "Jakarta", "Head office", "01-03-2015", "Acme", "Engineer", "ann@example.com" },
                new[] { "EmployeeID", "FullName", "Grade", "Area", "Point", "JoinDate", "CompanyID", "Position", "Email" }.Select(k => profile[k]));
        }

        [Fact]
        public void GetHistoryCommentGivesThePublicCommentsWithTaskAndApprover()
        {
            Insert("PCMWFRUNTASK", new { RegID = 5, Sequence = 1, BizFlowIDRun = "F1", TaskIDRun = "T1" });
            Insert("PCMWFDEFTASK", new { BizFlowID = "F1", TaskID = "T1", TaskName = "Approve" });
            Insert("PHRPA0001", new { EmployeeID = "E2", StartDate = Past, EndDate = Future, FullName = "Budi" });
            Insert("PCMWFRUNCOMMENT", new { RegID = 5, Sequence = 1, EmployeeIDApprover = "E2", Message = "Fine", MessageIsPrivate = "0" });
            // This comment has MessageIsPrivate "1" and must be left out; only the "0" row is
            // expected.
            Insert("PCMWFRUNCOMMENT", new { RegID = 5, Sequence = 1, EmployeeIDApprover = "E2", Message = "Secret", MessageIsPrivate = "1" });

            Dictionary<string, object> comment = Assert.Single(jobs.GetHistoryComment("5"));

            Assert.Equal("Fine", comment["Message"]);
            Assert.Equal("Approve", comment["TaskName"]);
            // ExecuteBy is the approver's EmployeeID and PHRPA0001 FullName joined by " - ".
            Assert.Equal("E2 - Budi", comment["ExecuteBy"]);
        }

        [Fact]
        public void GetPayslipDataGivesTheLinesOfTheRun()
        {
            Insert("PHRPYRESULT", new { EmployeeID = "E1", PayPeriod = "202603", Running = "01", PayType = "REG", WageType = "2000", WageTypeDesc = "Tax", Amount = -150.5 });
            Insert("PHRPYRESULT", new { EmployeeID = "E1", PayPeriod = "202603", Running = "01", PayType = "REG", WageType = "1000", WageTypeDesc = "Salary", Amount = 5000.0 });
            // This row is from period 202602, so it must not be returned for 202603.
            Insert("PHRPYRESULT", new { EmployeeID = "E1", PayPeriod = "202602", Running = "01", PayType = "REG", WageType = "1000", WageTypeDesc = "Salary", Amount = 4900.0 });

            List<Dictionary<string, object>> lines = jobs.GetPayslipData("202603", "E1", "01", "REG");

            // The Tax row was inserted first, but Salary is expected first, which matches
            // ascending WageType ("1000" before "2000").
            Assert.Equal(new object[] { "Salary", "Tax" }, lines.Select(l => l["WageTypeDesc"]));
            // Amount must come back as the double -150.5, not as text or a rounded value.
            Assert.Equal(-150.5, lines[1]["Amount"]);
        }

        [Fact]
        public void GetDistanceGivesTheNearestOffice()
        {
            Insert("PCMEPEMPOFF", new { EmployeeOffice = "SBY", EmployeeOfficeDesc = "Surabaya", LintangSelatan = -7.25, LintangUtara = 112.75 });
            Insert("PCMEPEMPOFF", new { EmployeeOffice = "JKT", EmployeeOfficeDesc = "Jakarta", LintangSelatan = -6.2, LintangUtara = 106.8 });
            // This office has no coordinates, and the single result shows it is neither picked nor
            // allowed to break the query.
            Insert("PCMEPEMPOFF", new { EmployeeOffice = "NEW", EmployeeOfficeDesc = "Not placed" });

            Dictionary<string, object> office = Assert.Single(jobs.GetDistance(-6.21, 106.85));

            Assert.Equal("JKT", office["EmployeeOffice"]);
            // Worked through, the point is 0.01° of latitude and about 0.05 × cos 6.2° ≈ 0.0497°
            // of longitude from JKT, about 0.0507° × 111.2 ≈ 5.6 km. The other office lies
            // hundreds of kilometres away.
            Assert.InRange((double)office["JarakKM"], 5.0, 6.5);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // id-ID writes decimals with a comma, so this run checks that the coordinates do
                // not lose their fraction when the current culture changes.
                CultureInfo.CurrentCulture = new CultureInfo("id-ID");
                office = Assert.Single(jobs.GetDistance(-6.21, 106.85));
                Assert.InRange((double)office["JarakKM"], 5.0, 6.5);
            }
            finally
            {
                // The culture is restored in finally so that a failed assertion does not leave
                // id-ID in place for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GetDefBizDataByTaskIdGivesTheFieldsWithComboboxValues()
        {
            Insert("PCMWFDEFTABLEBODY", new { TableName = "LEAVEFORM", Title = "Leave" });
            foreach (string field in new[] { "AttendanceType", "Reason", "HeaderSequence" })
                Insert("PCMWFDEFBIZDATA", new { BizProcessID = "LEAVE", TaskID = "T1", TableReference = "LEAVEFORM", FieldID = field, IsMobileView = "1" });
            Insert("SDATATABLEFIELD", new { TableName = "LEAVEFORM", FieldName = "AttendanceType", SeqNum = 1, DataRef = "ATTTYPE", TableRef = "PHRTMATTTYP" });
            Insert("SDATATABLEFIELD", new { TableName = "LEAVEFORM", FieldName = "Reason", SeqNum = 2, FixedValue = "Sick||Family" });
            Insert("SDATAFIELDREF", new { FieldName = "ATTTYPE", HelpDescription = "Where you work" });
            Insert("SDATAFIELDREFTXT", new { FieldName = "ATTTYPE", LangId = "en", HeaderTitle = "Attendance" });
            Insert("SDATAFIELDREFTXT", new { FieldName = "ATTTYPE", LangId = "id", HeaderTitle = "Kehadiran" });
            Insert("PHRTMATTTYP", new { AttendanceType = "OFC", AttendanceTypeDesc = "Office" });
            Insert("PHRTMATTTYP", new { AttendanceType = "FLD", AttendanceTypeDesc = "Field" });

            List<Dictionary<string, object>> fields = jobs.GetDefBizDataByTaskId("LEAVE", "T1", "LEAVEFORM");

            // The expected order follows SeqNum 1 and 2.
            Assert.Equal(new object[] { "AttendanceType", "Reason" }, fields.Select(f => f["FieldID"]));
            // AttendanceType's FixedValue is built from the PHRTMATTTYP rows named in TableRef,
            // each written as code=description and joined by "||", in insertion order.
            Assert.Equal("OFC=Office||FLD=Field", fields[0]["FixedValue"]);
            // Of the two SDATAFIELDREFTXT rows, the "en" one is expected.
            Assert.Equal("Attendance", fields[0]["HeaderTitle"]);
            // With no TableRef, the stored FixedValue is returned unchanged.
            Assert.Equal("Sick||Family", fields[1]["FixedValue"]);
        }
    }
}
