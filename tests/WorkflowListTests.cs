/*
 * Tests the workflow lists of LoadDataSet and the store paging of GetData against requests seeded
 * in the running (RUN) and history (HIS) workflow tables. The constructor gives every test the
 * same fixture: a token that resolves to ann and E1, a current position and approval group for E1,
 * a second employee E2, and one active LEAVE process, flow and task. The helpers write the main,
 * bizdata, task, PIC and approver rows for a request. Each test varies one field per request, so
 * the expected RegID list shows which filter and which order a list applies.
 */
using SoldeVex.Mobile.Element;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static SoldeVex.Mobile.Tests.TestDatabase;

namespace SoldeVex.Mobile.Tests
{
    /// <summary>
    /// The workflow lists of LoadDataSet, called with _params as the mobile client sends them, and
    /// the store paging of GetData. Ann (user ann, employee E1, token tok-ann) holds position P1
    /// and approval group G1; Bob is E2.
    /// </summary>
    public class WorkflowListTests
    {
        private readonly LoadDataSet lists = LoadDataSet.Instance;

        public WorkflowListTests()
        {
            Reset();
            // The lists resolve the Token entry of their params to a user through this row.
            Insert("SUSERTOKEN", new { Token = "tok-ann", UserName = "ann" });
            Insert("SUSERGENERALDATA", new { UserName = "ann", EmployeeID = "E1" });
            Insert("SUSERGENERALDATA", new { UserName = "bob", EmployeeID = "E2" });
            // Current personal records supply the full names that appear in the requester text.
            Insert("PHRPA0001", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, FullName = "Ann" });
            Insert("PHRPA0001", new { EmployeeID = "E2", StartDate = Past, EndDate = Future, FullName = "Bob" });
            // Position P1 and group G1 are the two indirect ways a task or approval can reach E1.
            Insert("PHRPA0002", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, Position = "P1" });
            Insert("PCMWFCUSTGRUPAPPR", new { RoleID = "G1", EmployeeID = "E1" });
            Insert("SMENUMOBILE", new { MenuId = "LEAVE", Title = "Leave", Active = "1" });
            // Active definitions of the LEAVE process, its flow F1 and task T1, which every seeded
            // request refers to.
            Insert("PCMWFDEFBIZPROC", new { BizProcessID = "LEAVE", BizProcessName = "Leave request", BizFlowID = "F1", Active = "1" });
            Insert("PCMWFDEFBIZFLOW", new { BizFlowID = "F1", BizFlowName = "Leave flow", Active = "1" });
            Insert("PCMWFDEFTASK", new { BizFlowID = "F1", TaskID = "T1", TaskName = "Approve", Active = "1" });
        }

        /// <summary>
        /// A request of the LEAVE process in the running (RUN) or history (HIS) tables.
        /// </summary>
        private static void Request(string tables, int regId, string creator, string onBehalf, string status, string flowType, string subject = "Leave")
        {
            // One column set fits both the RUN and HIS tables. UserCreate follows the creator,
            // giving ann for E1 and bob for anything else.
            Insert("PCMWF" + tables + "MAIN", new { RegID = regId, BizProcID = "LEAVE", BizflowID = "F1", TaskIDLast = "T1", FlowType = flowType,
                WorkflowStatus = status, EmpIDCreate = creator, EmpIDAs = onBehalf, UserCreate = creator == "E1" ? "ann" : "bob", Subject = subject, CreateDate = "20260301080000" });
            Insert("PCMWF" + tables + "BIZDATA", new { RegID = regId, BizProcessID = "LEAVE" });
        }

        /// <summary>
        /// Bob's running request whose first task waits for the PIC given.
        /// </summary>
        private static void Pending(int regId, string user, string employee, string position, string group, string isExecute = "0", string flowType = "200", string subject = "Leave")
        {
            // The main row always gets status U and flow type 200. The flowType argument sets only
            // the task row, and that row decides inbox versus draft (RegIDs 16 and 41).
            Request("RUN", regId, "E2", "E2", "U", "200", subject);
            Insert("PCMWFRUNTASK", new { RegID = regId, Sequence = 1, BizFlowIDRun = "F1", TaskIDRun = "T1", FlowType = flowType });
            // One of user, employee, position or group names the PIC; IsExecute "1" keeps the task
            // out of the inbox (RegID 15).
            Insert("PCMWFRUNPIC", new { RegID = regId, Sequence = 1, PICUser = user, PICEmpID = employee, PICPosition = position, PICGroup = group, IsExecute = isExecute });
        }

        /// <summary>
        /// A task of a request, with the approver row given as (employee, position, group).
        /// </summary>
        private static void Approver(string tables, int regId, string employee, string position, string group)
        {
            Insert("PCMWF" + tables + "TASK", new { RegID = regId, Sequence = 1, BizFlowID = "F1", TaskID = "T1", FlowType = "200" });
            Insert("PCMWF" + tables + "APPR", new { RegID = regId, Sequence = 1, EmployeeID = employee, Position = position, Groups = group });
        }

        private static IEnumerable<object> RegIds(List<Dictionary<string, object>> rows)
        {
            // RegID is normalised to int so that rows from different queries compare against plain
            // int lists.
            return rows.Select(r => (object)System.Convert.ToInt32(r["RegID"]));
        }

        [Fact]
        public void InboxListsTasksPendingForTheUserTheEmployeeThePositionAndTheGroups()
        {
            // RegIDs 10 to 13 reach ann by user, employee, position and group. 14 is bob's, 15 is
            // executed, 16 has a draft flow type, and 17 has no PIC at all, so those four are left
            // out.
            Pending(10, "ann", "", "", "");
            Pending(11, "", "E1", "", "");
            Pending(12, "", "", "P1", "", subject: "Trip");
            Pending(13, "", "", "", "G1");
            Pending(14, "bob", "", "", "");
            Pending(15, "ann", "", "", "", isExecute: "1");
            Pending(16, "ann", "", "", "", flowType: "900");
            Pending(17, "", "", "", "");
            // A current PHRPA0018 row for the token's employee makes the leave column "Y", even on
            // a row that E2 requested.
            Insert("PHRPA0018", new { EmployeeID = "E1", StartDate = Past, EndDate = Future });

            List<Dictionary<string, object>> inbox = lists.PDSWFINBOX0002M("Token[0]tok-ann");

            // Rows come back in descending RegID order.
            Assert.Equal(new object[] { 13, 12, 11, 10 }, RegIds(inbox));
            // RequesterIDName joins the creator's employee id and full name with " - ".
            Assert.Equal("E2 - Bob", inbox[0]["RequesterIDName"]);
            Assert.Equal("Y", inbox[0]["leave"]);
            // A Subject entry after the token narrows the inbox to request 12.
            Assert.Equal(new object[] { 12 }, RegIds(lists.PDSWFINBOX0002M("Token[0]tok-ann,Subject[1]Trip")));
        }

        [Fact]
        public void ListsAreEmptyWithoutAKnownToken()
        {
            // Request 17 has an empty PIC and request 30 an empty creator; a token that resolves
            // to nobody must not match these empty values.
            Pending(17, "", "", "", "");
            Request("RUN", 30, "", "", "U", "200");

            Assert.Empty(lists.PDSWFINBOX0002M("Token[0]unknown"));
            Assert.Empty(lists.PDSWFOUTBOX0002M("Token[0]unknown,ResultType[1]1"));
            // The draft list without any Token entry also gives nothing.
            Assert.Empty(lists.PDSWFDRAFT0002M("ResultType[1]1"));
        }

        [Fact]
        public void ArchiveListsOwnFinishedRequestsOrThoseTheUserApproved()
        {
            // 20 is ann's own finished history request, 21 is E2's approved by E1, 22 is ann's
            // running request with status F, 23 was approved by E3 only, and 24 is ann's but has
            // status U.
            Request("HIS", 20, "E1", "E1", "F", "500");
            Request("HIS", 21, "E2", "E2", "F", "500");
            Approver("HIS", 21, "E1", "", "");
            Request("RUN", 22, "E1", "E1", "F", "200", "Trip");
            Request("HIS", 23, "E2", "E2", "F", "500");
            Approver("HIS", 23, "E3", "", "");
            Request("HIS", 24, "E1", "E1", "U", "500");

            // ResultType 1 lists the user's own requests with status F from both running and
            // history tables; 24 drops out for status U.
            Assert.Equal(new object[] { 22, 20 }, RegIds(lists.PDSWFARCHIVE0002M("Token[0]tok-ann,ResultType[1]1")));
            // Without ResultType the list holds requests E1 approved: 21 but not 23.
            Assert.Equal(new object[] { 21 }, RegIds(lists.PDSWFARCHIVE0002M("Token[0]tok-ann")));
            Assert.Equal(new object[] { 22 }, RegIds(lists.PDSWFARCHIVE0002M("Token[0]tok-ann,ResultType[1]1,Subject[2]Trip")));
        }

        [Fact]
        public void OutboxListsRunningRequestsOnBehalfOfTheUserOrThoseTheUserApproves()
        {
            // 30 is ann's own, 31 is made by E2 on behalf of E1, 32 and 34 have approvers matching
            // P1 and G1, 33's approver matches neither, and 35 is ann's but finished.
            Request("RUN", 30, "E1", "E1", "U", "200");
            Request("RUN", 31, "E2", "E1", "U", "200");
            Request("RUN", 32, "E2", "E2", "U", "200");
            Approver("RUN", 32, "", "P1", "");
            Request("RUN", 33, "E2", "E2", "U", "200");
            Approver("RUN", 33, "E3", "P9", "");
            Request("RUN", 34, "E2", "E2", "U", "200");
            Approver("RUN", 34, "", "", "G1");
            Request("RUN", 35, "E1", "E1", "F", "200");

            // ResultType 1 gives running requests on behalf of E1 with status U; 35 drops out for
            // status F.
            Assert.Equal(new object[] { 31, 30 }, RegIds(lists.PDSWFOUTBOX0002M("Token[0]tok-ann,ResultType[1]1")));
            // ResultType 2 gives requests whose approver row matches E1, its position or its
            // group. The entries are swapped here, so they are matched by field name, not by
            // position.
            Assert.Equal(new object[] { 34, 32 }, RegIds(lists.PDSWFOUTBOX0002M("ResultType[1]2,Token[0]tok-ann")));
        }

        [Fact]
        public void DraftsListTheUsersDraftsAndDraftTasksInTheUsersQueue()
        {
            // 40 is ann's own draft with no PIC, 41 is E2's with a draft-type task whose PIC is
            // ann, 42 is E2's own draft, 43 is an ordinary task for ann, and 44 is E3's draft.
            Request("RUN", 40, "E1", "E1", "", "900");
            Insert("PCMWFRUNTASK", new { RegID = 40, Sequence = 1, BizFlowIDRun = "F1", TaskIDRun = "T1", FlowType = "900" });
            Pending(41, "ann", "", "", "", flowType: "900");
            Request("RUN", 42, "E2", "E2", "", "900");
            Insert("PCMWFRUNTASK", new { RegID = 42, Sequence = 1, BizFlowIDRun = "F1", TaskIDRun = "T1", FlowType = "900" });
            Pending(43, "ann", "", "", "");
            Request("RUN", 44, "E3", "E3", "", "900");
            Insert("PCMWFRUNTASK", new { RegID = 44, Sequence = 1, BizFlowIDRun = "F1", TaskIDRun = "T1", FlowType = "900" });
            // Request would set UserCreate to bob for E3; this gives 44 a different creating user,
            // so it is not ann's draft.
            Execute("UPDATE PCMWFRUNMAIN SET UserCreate = 'joanna' WHERE RegID = 44", new Dictionary<string, object>());

            List<Dictionary<string, object>> drafts = lists.PDSWFDRAFT0002M("Token[0]tok-ann");

            Assert.Equal(new object[] { 41, 40 }, RegIds(drafts));
            // For 41 the PIC comes from its PIC row, for 40 from its creator, and both give ann.
            Assert.Equal(new object[] { "ann", "ann" }, drafts.Select(d => d["PIC"]));
        }

        [Fact]
        public void TransItemsListTheItemsOfTheType()
        {
            Insert("PCMTRANSITEM", new { ItemType = "ALLOWANCE", ItemCode = "MEAL", ItemDescription = "Meal" });
            Insert("PCMTRANSITEM", new { ItemType = "DEDUCTION", ItemCode = "LOAN", ItemDescription = "Loan" });
            Insert("PCMTRANSITEM", new { ItemType = "ALLOWANCE", ItemCode = "FUEL", ItemDescription = "Fuel" });

            // Only ALLOWANCE items appear, FUEL before MEAL although it was inserted later.
            Assert.Equal(new object[] { "FUEL", "MEAL" }, lists.PDSTRANSITEMS("ALLOWANCE").Select(i => i["ItemCode"]));
        }

        [Fact]
        public void StorePagingPagesACataloguedTableFilteredByTheParams()
        {
            // TableType 01 makes the paging job read the catalogued table directly.
            Insert("STABLECATALOG", new { TableName = "PHRPA0012", TableType = "01" });
            // Three E1 rows with different end dates, plus one E2 row that the EmployeeID filter
            // removes.
            foreach (string end in new[] { "20241231", "99991231", "20251231" })
                Insert("PHRPA0012", new { EmployeeID = "E1", StartDate = Past, EndDate = end, CommunicationDescription = end });
            Insert("PHRPA0012", new { EmployeeID = "E2", StartDate = Past, EndDate = "20301231" });
            int total = 0;

            var page = GetData.Instance.GetStorePaging("PHRPA0012", "EmployeeID[0]E1", "tok-ann", 2, 1, 1, ref total);

            // total counts all three E1 rows, while the page holds only one: the middle of the
            // three end dates.
            Assert.Equal(3, total);
            Assert.Equal(new[] { "20251231" }, page.Select(r => r["EndDate"]));
        }

        [Fact]
        public void StorePagingRunsAStoreWithTheTokenOfItsParamsElseTheCallersAndTakesItsSecondPage()
        {
            // TableType 02 makes the paging job run the list named in StoreTable instead of
            // reading a table.
            Insert("STABLECATALOG", new { TableName = "MYINBOX", TableType = "02", StoreTable = "PDSWFINBOX0002M" });
            Pending(10, "ann", "", "", "");
            Pending(11, "ann", "", "", "");
            Pending(12, "ann", "", "", "");
            int total = 0;

            // The params carry no Token, so the caller's token is used. The three pending requests
            // come back as 12, 11, 10, and the second page of two holds only 10.
            var page = GetData.Instance.GetStorePagingAuth("MYINBOX", "", "M01", "tok-ann", 2, 2, 2, ref total);

            Assert.Equal(3, total);
            // RegID comes back as text from this path.
            Assert.Equal(new[] { "10" }, page.Select(r => r["RegID"]));
            // A Token entry in the params wins over the caller's token argument, which matches no
            // user.
            page = GetData.Instance.GetStorePaging("MYINBOX", "Token[0]tok-ann", "tok-other", 1, 0, 2, ref total);
            Assert.Equal(new[] { "12", "11" }, page.Select(r => r["RegID"]));
        }
    }
}
