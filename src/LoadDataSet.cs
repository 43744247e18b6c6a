/*
 * Lists workflow registrations for a user identified by a token, and runs a stored procedure for
 * transaction items, returning each result as a list of column-name-to-value dictionaries. The
 * four workflow methods share one path: split the comma-separated parameter string, take the Token
 * entry (two also take ResultType), and return an empty list when no token is found. Otherwise
 * they resolve the user, load that user's group role IDs and position, and build T-SQL text with
 * those values written in as quoted literals. The leftover parameter text becomes a parameterized
 * filter appended before a final ORDER BY RegID DESC. The class keeps no state besides its
 * singleton, and each call reads the SolreraDataAccess configuration and builds its own database
 * helpers.
 */
using SoldeVex.SolreraES.Business.WorkFlow;
using SoldeVex.SolreraES.Data.Access;
using SoldeVex.SolreraES.Data.Core;
using SoldeVex.SolreraES.Data.Element;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using ES = SoldeVex.SolreraES.Core.Util;

namespace SoldeVex.Mobile.Element
{
    /// <summary>
    /// Groups the list queries behind one shared instance. No method reads or writes instance
    /// fields, so each result depends only on the parameter string, the configuration and the
    /// database contents at the time of the call.
    /// </summary>
    public class LoadDataSet
    {
        /// <summary>
        /// Holds the object handed out by Instance. It stays null until Instance is first read.
        /// </summary>
        private static LoadDataSet _instance;

        /// <summary>
        /// Creates the object on the first read and returns that same object on every later read.
        /// The class carries no per-call data, so nothing passes from one call to the next through
        /// the shared object.
        /// </summary>
        public static LoadDataSet Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new LoadDataSet();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Doubles every single quote so the text can sit between the quotes that callers write
        /// around {0}. For example, ab'c becomes ab''c, which SQL Server reads back as ab'c.
        /// Convert.ToString turns a null object into an empty string, so a null value produces ''
        /// in the query. Only quotes are changed, so the value must be placed inside a quoted
        /// literal for the doubling to have its effect.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Returns PCMWFRUNPIC rows whose IsExecute is '0' or NULL and which are assigned to the
        /// token's user by user ID, employee ID, position or group. Each row is joined with its run
        /// header, task, acting employee and SMENUMOBILE entry, and FlowType '900' tasks are
        /// excluded. The parameter string must hold an entry such as Token[0]abc, and every other
        /// entry becomes an extra filter. When no token is found, an empty list comes back before
        /// any query runs.
        /// </summary>
        public List<Dictionary<string, object>> PDSWFINBOX0002M(string _params)
        {
            IDatabase dbHelper = DatabaseFactory.Create();
            // If the SolreraDataAccess section is missing or of another type, the as cast yields
            // null and the next line throws a NullReferenceException. The settings are read again
            // on every call and none are cached in the class.
            DataConfigSection dataConfiguration = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            // dbAccess runs only the final parameterized query. dbHelper serves the lookup queries
            // and builds the filter text.
            DbAccess dbAccess = new DbAccess(dataConfiguration.DatabaseType, dataConfiguration.Server, dataConfiguration.Database, dataConfiguration.User, dataConfiguration.Password);

            List<Dictionary<string, object>> lstResult = new List<Dictionary<string, object>>();

            // Today's date in the form returned by DatetimeToDateStrDB8. It is computed once, so
            // the PHRPA0018 lookup and every date test inside the main query compare against the
            // same value even if the call crosses midnight.
            var datetimeNow = ES.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            // Starts as "N" and becomes "Y" only if PHRPA0018 has a row for this employee whose
            // StartDate to EndDate range includes today. The value is then written into every
            // result row as the leave column.
            var leaveFlag = "N";
            var msg = string.Empty;

            // Both workflow services are created per call. WFSvc turns the token's user into the
            // login record whose user_id and emp_id go into the SQL, and WFSvcInbox supplies the
            // employee's position.
            IWorkFlow WFSvc = new WorkFlowImplementation();
            WorkFlowInbox WFSvcInbox = new WorkFlowInbox();

            var token = string.Empty;
            // Receives the parameter string with the Token entry removed. It stays empty when no
            // entry contains Token, but the method returns early in that case, so the filter is
            // built only from text left after a Token entry was found.
            string _paramsString = string.Empty;

            // RemoveEmptyEntries drops the blanks left by doubled or trailing commas, so
            // "Token[0]abc,,X[1]y," yields two entries. A comma inside a value would split that
            // value into separate entries.
            string[] entries = _params.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < entries.Length; i++)
            {
                // For "Token[0]abc", index is "0", and splitting on "[0]" gives ["Token", "abc"],
                // so the token is "abc". If the entry has no ']', Substring throws. If nothing
                // follows the bracket, the split yields one part and the token stays empty.
                if (entries[i].Contains("Token"))
                {
                    string entry = entries[i];
                    // Removes the entry from the original string, not from the previous result, so
                    // only the last Token entry seen is missing from the filter text. The
                    // surrounding commas stay: "A[0]x,Token[1]t" becomes "A[0]x,". Replace removes
                    // every occurrence of the entry text, including any copy of it inside another
                    // entry.
                    _paramsString = _params.Replace(entry, "");

                    var startIndex = entry.IndexOf("[") + 1;
                    var endIndex = entry.IndexOf("]");
                    var index = entry.Substring(startIndex, endIndex - startIndex);
                    // The split uses the exact bracket text rather than the first ']', so a value
                    // may contain ']' as long as it does not repeat the "[index]" text. For
                    // example, "Token[0]a]b" gives the token "a]b", while "Token[0]a[0]b" splits
                    // into three parts and leaves the token unchanged.
                    string[] parts = entry.Split(new[] { "[" + index + "]" }, StringSplitOptions.RemoveEmptyEntries);

                    if(parts.Length == 2)
                    {
                        token = parts[1];
                    }
                }
            }

            // Without a token no user can be resolved, so the empty list is returned and no query
            // is sent to the database.
            if (string.IsNullOrWhiteSpace(token))
                return lstResult;

            // The login record resolved here supplies emp_id and user_id, which every later lookup
            // and the main query filter on.
            UserData user = UserData.GetByToken(token);
            var userLogin = WFSvc.GetUserLogin(user);

            List<WhereClause> whereClauseCustomGroup = new List<WhereClause>();
            // Reads the PCMWFCUSTGRUPAPPR rows for this employee. Each row's RoleID later adds one
            // group term to the assignment test, so a user in three groups gets three extra OR
            // terms.
            whereClauseCustomGroup.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = userLogin.emp_id
            });
            var lstCustomGroup = dbHelper.GetData("PCMWFCUSTGRUPAPPR", whereClauseCustomGroup);

            List<string> lstRoleID = new List<string>();
            foreach (var item in lstCustomGroup)
            {
                // Each RoleID is kept as text and blanks are not skipped here. A blank role
                // produces the term PICGroup != '' AND PICGroup = '', which no row can satisfy, so
                // it adds nothing.
                lstRoleID.Add(item["RoleID"].ToString());
            }

            // The position is one more way a PIC row can be assigned to the user. When it comes
            // back null or blank, the position term is left out of the main query.
            string positionApproval = WFSvcInbox.GetPositionOfEmp(userLogin.emp_id);

            var whereClauseCmd = new List<WhereClause>();
            // Looks for PHRPA0018 rows for this employee whose StartDate is on or before today and
            // whose EndDate is on or after today. The three conditions are passed together, so a
            // row must meet all of them.
            whereClauseCmd.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = userLogin.emp_id
            });
            whereClauseCmd.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LesserThanOrEqual,
                TargetValue = datetimeNow
            });
            whereClauseCmd.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterThanOrEqual,
                TargetValue = datetimeNow
            });
            var lstCMD = dbHelper.GetData("PHRPA0018", whereClauseCmd);

            // Only whether such rows exist matters. Their contents are never read.
            if (lstCMD.Count() > 0)
            {
                leaveFlag = "Y";
            }

            var sbInboxQuery = new StringBuilder();

            // The DISTINCT select is wrapped in a derived table inside a common table expression
            // named INBOX. This way, the filter and ORDER BY appended later see only the output
            // column names, such as RegID, Title or TaskName, and not the table aliases used
            // inside.
            sbInboxQuery.Append(" WITH INBOX ");
            sbInboxQuery.Append("      AS ( SELECT   * ");
            sbInboxQuery.Append("                     FROM ( SELECT DISTINCT ");
            sbInboxQuery.Append("                                   runmain.CreateDate , ");
            sbInboxQuery.Append("                                   runmain.ChangeDate , ");
            sbInboxQuery.Append("                                   runmain.BizProcID , ");
            sbInboxQuery.Append("                                   defproc.Title , ");
            sbInboxQuery.Append("                                   runpic.RegID , ");
            sbInboxQuery.Append("                                   runtask.TaskIDRun , ");
            sbInboxQuery.Append("                                   runtask.BizFlowIDRun AS BizFlowID , ");
            // Each TOP (1) scalar subquery without ORDER BY returns one matching row chosen by the
            // server. When no active row matches, the column is NULL and the row itself is still
            // kept.
            sbInboxQuery.Append("                                  ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                                           defwf.BizFlowName ");
            sbInboxQuery.Append("                                      FROM PCMWFDEFBIZFLOW AS defwf WITH ( NOLOCK ) ");
            sbInboxQuery.Append("                                     WHERE defwf.BizFlowID = runtask.BizFlowIDRun ");
            sbInboxQuery.Append("                                       AND defwf.Active = '1' ");
            sbInboxQuery.Append("                                   ) AS BizFlowName , ");
            sbInboxQuery.Append("                                   runtask.Sequence , ");
            sbInboxQuery.Append("                                   runmain.EmpIDCreate AS RequesterID , ");
            // Builds text of the form "creator-id - full name" from the creator's PHRPA0001 row
            // that is valid today. Under SQL Server's default null concatenation, a creator with
            // no such row gives a NULL RequesterIDName, but the row stays in the result.
            sbInboxQuery.Append("                                   runmain.EmpIDCreate + ' - ' ");
            sbInboxQuery.Append("                                   + ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                                              p.FullName ");
            sbInboxQuery.Append("                                         FROM PHRPA0001 AS p WITH ( NOLOCK ) ");
            // The date text is written here without quotes, as it is in the pers conditions
            // further down. It therefore forms whatever literal the DatetimeToDateStrDB8 output
            // reads as. The draft method writes the same value inside quotes.
            sbInboxQuery.AppendFormat("                                  WHERE p.StartDate <= {0} ", datetimeNow);
            sbInboxQuery.AppendFormat("                                    AND p.EndDate >= {0} ", datetimeNow);
            sbInboxQuery.Append("                                          AND EmployeeID = runmain.EmpIDCreate ");
            sbInboxQuery.Append("                                   ) AS RequesterIDName , ");
            sbInboxQuery.Append("                                   runmain.EmpIDAs AS OnBehalf , ");
            // Unlike the requester name, this name comes from the joined pers row, so the WHERE
            // clause enforces it. A run whose EmpIDAs has no PHRPA0001 row covering today is
            // dropped from the result entirely.
            sbInboxQuery.Append("                                   runmain.EmpIDAs + ' - ' + pers.FullName AS OnBehalfName , ");
            sbInboxQuery.Append("                                   ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                                            deftask.TaskName ");
            sbInboxQuery.Append("                                      FROM  PCMWFDEFTASK AS deftask WITH ( NOLOCK ) ");
            sbInboxQuery.Append("                                     WHERE  deftask.TaskID = runtask.TaskIDRun ");
            sbInboxQuery.Append("                                        AND deftask.BizFlowID = runtask.BizFlowIDRun ");
            sbInboxQuery.Append("                                        AND deftask.Active = '1' ");
            sbInboxQuery.Append("                                   ) AS TaskName , ");
            sbInboxQuery.Append("                                   runpic.PICUser AS PIC , ");
            sbInboxQuery.Append("                                   runmain.Description , ");
            sbInboxQuery.Append("                                   runmain.Subject , ");
            // The three Last… subqueries scan PCMWFRUNTASK for the same registration, keep
            // FlowType '200' or '400', and take the row with the highest Sequence. With tasks at
            // Sequence 1 ('200'), 2 ('400') and 3 ('100'), all three report Sequence 2: its task
            // name, its ExecuteUser and its date. The inner name lookup does not test Active,
            // unlike TaskName above.
            sbInboxQuery.Append("                                   ( SELECT TOP ( 1 ) ( SELECT TaskName ");
            sbInboxQuery.Append("                                                       FROM  PCMWFDEFTASK ");
            sbInboxQuery.Append("                                                       WHERE BizFlowID = a.BizFlowID ");
            sbInboxQuery.Append("                                                       AND TaskID = a.TaskID ) ");
            sbInboxQuery.Append("                                   FROM PCMWFRUNTASK a ");
            sbInboxQuery.Append("                                   WHERE RegID = runmain.RegID ");
            sbInboxQuery.Append("                                   AND a.FlowType IN ( '200', '400' ) ");
            sbInboxQuery.Append("                                   ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("                                   ) AS LastAction , ");
            sbInboxQuery.Append("                                   ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                                           ExecuteUser ");
            sbInboxQuery.Append("                                       FROM PCMWFRUNTASK a ");
            sbInboxQuery.Append("                                       WHERE RegID = runmain.RegID ");
            sbInboxQuery.Append("                                       AND a.FlowType IN ( '200', '400' )");
            sbInboxQuery.Append("                                       ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("                                   ) AS LastActionPIC , ");
            sbInboxQuery.Append("                                   ( SELECT TOP ( 1 ) ");
            // A non-blank ExecuteDate wins. InboundDate is used when ExecuteDate is NULL or empty.
            sbInboxQuery.Append("                                           CASE WHEN ( ExecuteDate IS NOT NULL ");
            sbInboxQuery.Append("                                                       AND ExecuteDate <> '' ");
            sbInboxQuery.Append("                                                   ) THEN ExecuteDate ");
            sbInboxQuery.Append("                                               ELSE InboundDate ");
            sbInboxQuery.Append("                                           END ");
            sbInboxQuery.Append("                                       FROM PCMWFRUNTASK a ");
            sbInboxQuery.Append("                                   WHERE RegID = runmain.RegID ");
            sbInboxQuery.Append("                                   AND a.FlowType IN ( '200', '400' ) ");
            sbInboxQuery.Append("                                   ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("                                   ) AS LastActionDate , ");
            // StartDate and EndDate use the same expression, so both hold the first eight
            // characters of the run's CreateDate. The value is read again from PCMWFRUNMAIN by
            // RegID rather than taken from the joined header.
            sbInboxQuery.Append("                                   ( SELECT SUBSTRING(CreateDate, 1, 8) ");
            sbInboxQuery.Append("                                      FROM  PCMWFRUNMAIN ");
            sbInboxQuery.Append("                                     WHERE RegID = runmain.RegID ");
            sbInboxQuery.Append("                                   ) AS StartDate , ");
            sbInboxQuery.Append("                                   ( SELECT SUBSTRING(CreateDate, 1, 8) ");
            sbInboxQuery.Append("                                      FROM  PCMWFRUNMAIN ");
            sbInboxQuery.Append("                                     WHERE  RegID = runmain.RegID ");
            sbInboxQuery.Append("                                   ) AS EndDate , ");
            // leaveFlag is written in as a constant, so every row of one call carries the same "Y"
            // or "N".
            sbInboxQuery.AppendFormat("                               '{0}' AS leave ", leaveFlag);
            // The tables are joined with comma syntax, and all join conditions are in the WHERE
            // clause below. WITH (NOLOCK) reads without taking shared locks, so the list can
            // reflect changes that are not yet committed.
            sbInboxQuery.Append("                      FROM PCMWFRUNPIC AS runpic WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("                           PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("                           PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("                           PHRPA0001 AS pers WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("                           SMENUMOBILE AS defproc WITH ( NOLOCK ) ");
            // A PIC row counts here only when IsExecute is '0' or NULL. Any other value, such as
            // '1', excludes it.
            sbInboxQuery.Append("                    WHERE  ( runpic.IsExecute = '0' ");
            sbInboxQuery.Append("                           OR runpic.IsExecute IS NULL ) ");
            // The assignment test is one parenthesised OR group: PIC user, then PIC employee, then
            // the optional position and one term per group. Each term pairs != '' with =, so an
            // empty login value cannot match empty columns. For example, with user_id empty,
            // PICUser != '' AND PICUser = '' is never true.
            sbInboxQuery.Append("                          AND ( ( runpic.PICUser != '' ");
            sbInboxQuery.AppendFormat("                          AND runpic.PICUser = '{0}' ) ", SqlLiteral(userLogin.user_id));
            sbInboxQuery.Append("                               OR ( runpic.PICEmpID != '' ");
            sbInboxQuery.AppendFormat("                        AND runpic.PICEmpID = '{0}' ) ", SqlLiteral(userLogin.emp_id));
            // Leaving the term out for a blank position keeps the group unchanged. SqlLiteral
            // doubles any quote in the value before it goes between the quotes.
            if (!string.IsNullOrWhiteSpace(positionApproval))
            {
                sbInboxQuery.AppendFormat(" OR (runpic.PICPosition != '' AND runpic.PICPosition = '{0}' ) ", SqlLiteral(positionApproval));
            }
            foreach (var item in lstRoleID)
            {
                sbInboxQuery.AppendFormat(" OR (runpic.PICGroup != '' AND runpic.PICGroup = '{0}' ) ", SqlLiteral(item));
            }
            // Closes the OR group opened before the PICUser test. Terms added by the if and the
            // loop above must stay between these two points, or they would stop being ORed with
            // the user and employee tests and would widen the whole WHERE clause.
            sbInboxQuery.Append("                           ) ");
            sbInboxQuery.Append("                         AND defproc.Active = '1' ");
            sbInboxQuery.Append("                         AND runtask.RegID = runpic.RegID ");
            sbInboxQuery.Append("                         AND runtask.Sequence = runpic.Sequence ");
            // pers is joined on the acting employee and limited to PHRPA0001 rows valid today. If
            // several rows cover today, the run appears once per row, and DISTINCT removes only
            // rows that are identical in every column.
            sbInboxQuery.Append("                         AND ( pers.EmployeeID = runmain.EmpIDAs ) ");
            sbInboxQuery.Append("                         AND runmain.RegID = runpic.RegID ");
            sbInboxQuery.AppendFormat("                   AND pers.StartDate <= {0} ", datetimeNow);
            sbInboxQuery.AppendFormat("                   AND pers.EndDate >= {0} ", datetimeNow);
            // defproc here is SMENUMOBILE, matched on MenuId, and only active entries pass. This
            // query returns its Title column, whereas the archive, outbox and draft queries return
            // BizProcessName from PCMWFDEFBIZPROC.
            sbInboxQuery.Append("                         AND defproc.MenuId = runmain.BizprocID ");
            // FlowType '900' tasks are excluded, but NULL and empty ones are kept. For NULL, !=
            // '900' is unknown, so the ISNULL test turns the value into '' = '' and the row
            // passes.
            sbInboxQuery.Append("                         AND ( runtask.FlowType != '900' ");
            sbInboxQuery.Append("                              OR ISNULL(runtask.FlowType, '') = '') ");
            sbInboxQuery.Append("                    ) AS INBOX_DISTINCT ");
            sbInboxQuery.Append("   ) ");
            sbInboxQuery.Append(" SELECT * FROM INBOX ");

            var lstWhere = new List<WhereClause>();
            // The leftover text is turned into WhereClause items, which
            // ConstructSQLQueryWhereClause then turns into SQL text and parameters.
            lstWhere = DictionaryData.Instance.GetWhereClauseByString(_paramsString);
            // Both arrays start empty rather than null, so a filter that adds no parameters still
            // hands valid arrays to the execute call.
            DbParameter[] inParams = new DbParameter[0];
            DbParameter[] outParams = new DbParameter[0];
            string whereClause;
            // Fills inParams by reference. The same array must be passed to the execute call, or the
            // placeholders go unbound.
            whereClause = dbHelper.ConstructSQLQueryWhereClause(lstWhere, ref inParams);

            // With no filter items, the text is not appended and the query ends at SELECT * FROM
            // INBOX, followed only by the ORDER BY.
            if (lstWhere.Count > 0)
            {
                sbInboxQuery.Append(whereClause);
            }

            // Sorts the final rows by RegID, largest first, following the column's SQL type.
            sbInboxQuery.Append(" ORDER BY RegID DESC ");

            // Executes the finished text with the filter parameters. outParams starts empty, and
            // msg is passed by reference to the call.
            lstResult = dbAccess.ExecuteToDictionary(inParams, ref outParams, sbInboxQuery.ToString(), ref msg);
            return lstResult;
        }

        /// <summary>
        /// Returns finished registrations (WorkflowStatus 'F') in two steps: a first query collects
        /// their RegIDs, and a second loads display columns for those IDs from both the history
        /// tables and the running tables. ResultType "1" selects runs that the user both created
        /// and acted as. Any other value, including a missing ResultType, selects runs created by
        /// others where the user, the user's position or one of the user's groups appears in the
        /// approval records. The result is empty when there is no token or no RegID matches.
        /// </summary>
        public List<Dictionary<string, object>> PDSWFARCHIVE0002M(string _params)
        {
            IDatabase dbHelper = DatabaseFactory.Create();
            DataConfigSection dataConfiguration = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(dataConfiguration.DatabaseType, dataConfiguration.Server, dataConfiguration.Database, dataConfiguration.User, dataConfiguration.Password);

            List<Dictionary<string, object>> lstResult = new List<Dictionary<string, object>>();

            var datetimeNow = ES.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            // sbQuery holds the RegID query, sbInboxQuery holds the display query, and
            // lstRunningID carries the IDs from the first query to the second.
            var sbQuery = new StringBuilder();
            var sbInboxQuery = new StringBuilder();
            List<string> lstRunningID = new List<string>();

            IWorkFlow WFSvc = new WorkFlowImplementation();
            WorkFlowInbox WFSvcInbox = new WorkFlowInbox();

            var msg = string.Empty;
            var token = string.Empty;
            var resultType = string.Empty;
            string _paramsString = string.Empty;
            // Unlike the inbox and draft methods, the filter text starts as the full string, and
            // each matched entry is removed from the running result. Both Token and ResultType are
            // therefore gone before the filter is built: "Token[0]t,ResultType[1]1,X[2]y" leaves
            // ",,X[2]y".
            _paramsString = _params;
            string[] entries = _params.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < entries.Length; i++)
            {
                if (entries[i].Contains("Token"))
                {
                    string entry = entries[i];
                    _paramsString = _paramsString.Replace(entry, "");

                    var startIndex = entry.IndexOf("[") + 1;
                    var endIndex = entry.IndexOf("]");
                    var index = entry.Substring(startIndex, endIndex - startIndex);
                    string[] parts = entry.Split(new[] { "[" + index + "]" }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length == 2)
                    {
                        token = parts[1];
                    }
                }

                // Parsed the same way as Token, so "ResultType[1]1" yields "1". Each block tests
                // the same entry on its own, so an entry whose text contains both words is handled
                // by both.
                if (entries[i].Contains("ResultType"))
                {
                    string entry = entries[i];
                    _paramsString = _paramsString.Replace(entry, "");

                    var startIndex = entry.IndexOf("[") + 1;
                    var endIndex = entry.IndexOf("]");
                    var index = entry.Substring(startIndex, endIndex - startIndex);
                    string[] parts = entry.Split(new[] { "[" + index + "]" }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length == 2)
                    {
                        resultType = parts[1];
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(token))
                return lstResult;

            // The user, group and position lookups below are the same as in the inbox method.
            UserData user = UserData.GetByToken(token);
            var userLogin = WFSvc.GetUserLogin(user);

            List<WhereClause> whereClauseCustomGroup = new List<WhereClause>();
            whereClauseCustomGroup.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = userLogin.emp_id
            });
            var lstCustomGroup = dbHelper.GetData("PCMWFCUSTGRUPAPPR", whereClauseCustomGroup);

            List<string> lstRoleID = new List<string>();
            foreach (var item in lstCustomGroup)
            {
                lstRoleID.Add(item["RoleID"].ToString());
            }

            string positionApproval = WFSvcInbox.GetPositionOfEmp(userLogin.emp_id);

            // Only the exact text "1" takes this branch. Values such as " 1" or "01" go to the
            // approval branch.
            if (resultType == "1")
            {
                sbQuery.Clear();
                // Collects the RegIDs of finished runs that the user both created and acted as,
                // from the running table and from the history table. UNION ALL keeps an ID found
                // in both tables twice, which only repeats it inside the IN list built later.
                sbQuery.Append(" SELECT DISTINCT runmain.RegID ");
                sbQuery.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) ");
                sbQuery.AppendFormat("  WHERE runmain.EmpIDCreate = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("    AND runmain.EmpIDAs = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("          AND runmain.WorkflowStatus = 'F' ");
                sbQuery.Append("  UNION ALL ");
                sbQuery.Append(" SELECT DISTINCT runmain.RegID ");
                sbQuery.Append("   FROM PCMWFHISMAIN AS runmain WITH ( NOLOCK ) ");
                sbQuery.AppendFormat("  WHERE runmain.EmpIDCreate = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("    AND runmain.EmpIDAs = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("          AND runmain.WorkflowStatus = 'F' ");

                var lstRunningDataOwnSelfMe = dbHelper.GetDataDictionaryByQuery(sbQuery.ToString(), ref msg);

                foreach (var row in lstRunningDataOwnSelfMe)
                {
                    lstRunningID.Add(row["RegID"].ToString());
                }
            }
            else
            {
                sbQuery.Clear();
                // The first half finds history runs that the user neither created nor acted as and
                // that have an approval record at the same Sequence as a task. The approval must
                // name the employee, the position or one of the user's non-blank groups. The '{0}'
                // != '' terms compare the literal with itself, so a blank emp_id or position makes
                // that term false. For example, with an empty position, '' != '' removes the
                // Position test.
                sbQuery.Append(" SELECT DISTINCT runtask.RegID ");
                sbQuery.Append("   FROM PCMWFHISMAIN AS runmain WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFHISTASK AS runtask WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFHISAPPR AS runapv WITH ( NOLOCK ) ");
                sbQuery.Append("WHERE   runmain.WorkflowStatus = 'F' ");
                sbQuery.Append("    AND runtask.RegID = runmain.RegID ");
                sbQuery.Append("    AND runapv.RegID = runtask.RegID ");
                sbQuery.Append("    AND runapv.Sequence = runtask.Sequence ");
                sbQuery.AppendFormat(" AND ( runmain.EmpIDCreate != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat(" AND runmain.EmpIDAs != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("            ) ");
                sbQuery.AppendFormat("  AND ( ( runapv.EmployeeID = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("  AND '{0}' != '' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("              ) ");
                sbQuery.AppendFormat("  OR ( runapv.Position = '{0}' ", SqlLiteral(positionApproval));
                sbQuery.AppendFormat("       AND '{0}' != '' ", SqlLiteral(positionApproval));
                sbQuery.Append("                 ) ");
                // Blank role IDs are skipped here, unlike in the inbox query. Each remaining role
                // adds an OR term inside the group that is closed right after the loop.
                foreach (var roleID in lstRoleID)
                {
                    if (!string.IsNullOrWhiteSpace(roleID))
                    {
                        sbQuery.AppendFormat(" OR runapv.Groups = '{0}' ", SqlLiteral(roleID));
                    }
                }
                sbQuery.Append("            ) ");
                sbQuery.Append(" UNION ALL ");
                // The second half adds PCMWFHISPIC and keeps tasks with TaskStatus 'C' whose PIC
                // employee is the user. The approval record at the same Sequence must name a
                // different employee, or match the position or a group; the first approval term
                // here uses != rather than =.
                sbQuery.Append(" SELECT DISTINCT runtask.RegID ");
                sbQuery.Append("  FROM  PCMWFHISMAIN AS runmain WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFHISTASK AS runtask WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFHISAPPR AS runapv WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFHISPIC AS runpic WITH ( NOLOCK ) ");
                sbQuery.Append(" WHERE  runtask.RegID = runmain.RegID ");
                sbQuery.Append("    AND runmain.WorkflowStatus = 'F' ");
                sbQuery.Append("    AND runapv.RegID = runtask.RegID ");
                sbQuery.Append("    AND runpic.RegID = runapv.RegID ");
                sbQuery.Append("    AND runpic.Sequence = runapv.Sequence ");
                sbQuery.Append("    AND runapv.Sequence = runtask.Sequence ");
                sbQuery.AppendFormat(" AND runmain.EmpIDCreate != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat(" AND runmain.EmpIDAs != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("       AND runtask.TaskStatus = 'C' ");
                sbQuery.AppendFormat(" AND runpic.PICEmpID = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat(" AND ( ( runapv.EmployeeID != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("       AND '{0}' != '' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("     ) ");
                sbQuery.AppendFormat("   OR ( runapv.Position = '{0}' ", SqlLiteral(positionApproval));
                sbQuery.AppendFormat("       AND '{0}' != '' ", SqlLiteral(positionApproval));
                sbQuery.Append("             ) ");
                foreach (var roleID in lstRoleID)
                {
                    if (!string.IsNullOrWhiteSpace(roleID))
                    {
                        sbQuery.AppendFormat(" OR runapv.Groups = '{0}' ", SqlLiteral(roleID));
                    }
                }
                sbQuery.Append("                    ) ");

                // Both halves run as one statement, and each returned row adds its RegID, as text,
                // to the list.
                var lstRunningDataApproval = dbHelper.GetDataDictionaryByQuery(sbQuery.ToString(), ref msg);

                foreach (var row in lstRunningDataApproval)
                {
                    lstRunningID.Add(row["RegID"].ToString());
                }
            }

            // The display query runs only when at least one RegID was found. With none, the joined
            // list below would be empty, Substring(1, -1) would throw, and IN ( ) would not be
            // valid SQL.
            if (lstRunningID.Count() > 0)
            {
                // The outer SELECT * FROM ( … ) AS ARCHIVE wraps a UNION ALL of two derived
                // tables: Tbl, from the history tables, and Tbl2, from the running tables. UNION
                // ALL matches columns by position, so both halves must keep the same number and
                // order of columns, and the column names come from the first half.
                sbInboxQuery.Append(" SELECT * FROM ( ");
                sbInboxQuery.Append(" SELECT  * FROM ( SELECT DISTINCT ");
                sbInboxQuery.Append("                        runmain.CreateDate , ");
                sbInboxQuery.Append("                        runmain.ChangeDate , ");
                sbInboxQuery.Append("                        runmain.BizProcID , ");
                sbInboxQuery.Append("                        defproc.BizProcessName , ");
                sbInboxQuery.Append("                        runmain.RegID , ");
                // TaskIDRun and BizFlowID come from the header's TaskIDLast and BizflowID rather
                // than from a task row, and the task and flow names are looked up from those two
                // values.
                sbInboxQuery.Append("                        runmain.TaskIDLast AS TaskIDRun , ");
                sbInboxQuery.Append("                        runmain.BizflowID AS BizFlowID , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    defwf.BizFlowName ");
                sbInboxQuery.Append("                          FROM      PCMWFDEFBIZFLOW AS defwf WITH ( NOLOCK ) ");
                sbInboxQuery.Append("                          WHERE     defwf.BizFlowID = runmain.BizflowID ");
                sbInboxQuery.Append("                                    AND defwf.Active = '1' ");
                sbInboxQuery.Append("                        ) AS BizFlowName , ");
                // Sequence is the constant 0 in every row of this query, because no task row is
                // read.
                sbInboxQuery.Append("                        0 Sequence , ");
                sbInboxQuery.Append("                        runmain.EmpIDCreate AS RequesterID , ");
                sbInboxQuery.Append("                        runmain.EmpIDCreate + ' - ' ");
                sbInboxQuery.Append("                        + ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    p.FullName ");
                sbInboxQuery.Append("                            FROM    PHRPA0001 AS p WITH ( NOLOCK ) ");
                sbInboxQuery.AppendFormat("                      WHERE   p.StartDate <= {0} ", datetimeNow);
                sbInboxQuery.AppendFormat("                          AND p.EndDate >= {0} ", datetimeNow);
                sbInboxQuery.Append("                         AND EmployeeID = runmain.EmpIDCreate ) AS RequesterIDName , ");
                sbInboxQuery.Append("                        runmain.EmpIDAs AS OnBehalf , ");
                sbInboxQuery.Append("                        runmain.EmpIDAs + ' - ' + pers.FullName AS OnBehalfName , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    deftask.TaskName ");
                sbInboxQuery.Append("                          FROM      PCMWFDEFTASK AS deftask WITH ( NOLOCK ) ");
                sbInboxQuery.Append("                          WHERE     deftask.TaskID = runmain.TaskIDLast ");
                sbInboxQuery.Append("                                AND deftask.BizFlowID = runmain.BizflowID ");
                sbInboxQuery.Append("                                    AND deftask.Active = '1' ) AS TaskName , ");
                sbInboxQuery.Append("                        runmain.Description , ");
                sbInboxQuery.Append("                        runmain.Subject , ");
                // In this half the Last… subqueries read PCMWFHISTASK, while Tbl2 reads
                // PCMWFRUNTASK. Each picks the highest-Sequence task whose FlowType is '200' or
                // '400'.
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    ( SELECT TaskName ");
                sbInboxQuery.Append("                                      FROM      PCMWFDEFTASK ");
                sbInboxQuery.Append("                                      WHERE     BizFlowID = a.BizFlowID ");
                sbInboxQuery.Append("                                                AND TaskID = a.TaskID ");
                sbInboxQuery.Append("                                    ) ");
                sbInboxQuery.Append("                          FROM      PCMWFHISTASK a ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbInboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbInboxQuery.Append("                        ) AS LastAction , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    ExecuteUser ");
                sbInboxQuery.Append("                          FROM      PCMWFHISTASK a ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbInboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbInboxQuery.Append("                        ) AS LastActionPIC , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    CASE WHEN ( ExecuteDate IS NOT NULL ");
                sbInboxQuery.Append("                                                AND ExecuteDate <> '' ");
                sbInboxQuery.Append("                                              ) THEN ExecuteDate ");
                sbInboxQuery.Append("                                         ELSE InboundDate ");
                sbInboxQuery.Append("                                    END ");
                sbInboxQuery.Append("                          FROM      PCMWFHISTASK a ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbInboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbInboxQuery.Append("                        ) AS LastActionDate , ");
                sbInboxQuery.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                sbInboxQuery.Append("                          FROM      PCMWFHISMAIN ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                        ) AS StartDate , ");
                sbInboxQuery.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                sbInboxQuery.Append("                          FROM      PCMWFHISMAIN ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                        ) AS EndDate ");
                sbInboxQuery.Append("              FROM      PCMWFHISMAIN AS runmain WITH ( NOLOCK ) , ");
                sbInboxQuery.Append("                        PHRPA0001 AS pers WITH ( NOLOCK ) , ");
                sbInboxQuery.Append("                        PCMWFHISBIZDATA AS runbizdata WITH ( NOLOCK ) , ");
                sbInboxQuery.Append("                        PCMWFDEFBIZPROC AS defproc WITH ( NOLOCK ) ");
                sbInboxQuery.Append("              WHERE     runbizdata.RegID = runmain.RegID ");
                // Only headers whose FlowType is '500' or '200' are listed, and each needs a
                // PCMWFHISBIZDATA row whose process is active in PCMWFDEFBIZPROC. A RegID from the
                // first query that fails these joins does not appear.
                sbInboxQuery.Append("                        AND runmain.FlowType  in ( '500','200' ) ");
                sbInboxQuery.Append("                        AND defproc.Active = '1' ");
                sbInboxQuery.Append("                        AND defproc.BizProcessID = runbizdata.BizProcessID ");
                sbInboxQuery.Append("                        AND ( pers.EmployeeID = runmain.EmpIDAs ) ");
                sbInboxQuery.AppendFormat("                        AND pers.StartDate <= {0} ", datetimeNow);
                sbInboxQuery.AppendFormat("                        AND pers.EndDate >= {0} ", datetimeNow);
                sbInboxQuery.Append(" AND ");

                // Joins the IDs with commas by prefixing each with one and then dropping the first
                // character: ["12", "15"] gives ",12,15" and then "12,15". The IDs are written
                // without quotes, so each must read as a literal on its own, as digit-only values
                // do.
                string idList = "";
                foreach (var regID in lstRunningID)
                {
                    idList = idList + "," + regID;
                }
                idList = idList.Substring(1, idList.Length - 1);
                // The same list is reused for Tbl2, so both halves are limited to exactly the same
                // IDs.
                sbInboxQuery.AppendFormat(" runmain.RegID IN ( {0} ) ", idList);

                sbInboxQuery.Append(" ) AS Tbl ");
                sbInboxQuery.Append(" UNION ALL ");
                sbInboxQuery.Append(" SELECT  * FROM ( SELECT DISTINCT ");
                sbInboxQuery.Append("                        runmain.CreateDate , ");
                sbInboxQuery.Append("                        runmain.ChangeDate , ");
                sbInboxQuery.Append("                        runmain.BizProcID , ");
                sbInboxQuery.Append("                        defproc.BizProcessName , ");
                sbInboxQuery.Append("                        runmain.RegID , ");
                sbInboxQuery.Append("                        runmain.TaskIDLast AS TaskIDRun , ");
                sbInboxQuery.Append("                        runmain.BizflowID AS BizFlowID , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    defwf.BizFlowName ");
                sbInboxQuery.Append("                          FROM      PCMWFDEFBIZFLOW AS defwf WITH ( NOLOCK ) ");
                sbInboxQuery.Append("                          WHERE     defwf.BizFlowID = runmain.BizflowID ");
                sbInboxQuery.Append("                                    AND defwf.Active = '1' ");
                sbInboxQuery.Append("                        ) AS BizFlowName , ");
                sbInboxQuery.Append("                        0 Sequence , ");
                sbInboxQuery.Append("                        runmain.EmpIDCreate AS RequesterID , ");
                sbInboxQuery.Append("                        runmain.EmpIDCreate + ' - ' ");
                sbInboxQuery.Append("                        + ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    p.FullName ");
                sbInboxQuery.Append("                            FROM    PHRPA0001 AS p WITH ( NOLOCK ) ");
                sbInboxQuery.AppendFormat("                      WHERE   p.StartDate <= {0} ", datetimeNow);
                sbInboxQuery.AppendFormat("                          AND p.EndDate >= {0} ", datetimeNow);
                sbInboxQuery.Append("                         AND EmployeeID = runmain.EmpIDCreate ) AS RequesterIDName , ");
                sbInboxQuery.Append("                        runmain.EmpIDAs AS OnBehalf , ");
                sbInboxQuery.Append("                        runmain.EmpIDAs + ' - ' + pers.FullName AS OnBehalfName , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    deftask.TaskName ");
                sbInboxQuery.Append("                          FROM      PCMWFDEFTASK AS deftask WITH ( NOLOCK ) ");
                sbInboxQuery.Append("                          WHERE     deftask.TaskID = runmain.TaskIDLast ");
                sbInboxQuery.Append("                                AND deftask.BizFlowID = runmain.BizflowID ");
                sbInboxQuery.Append("                                    AND deftask.Active = '1' ) AS TaskName , ");
                sbInboxQuery.Append("                        runmain.Description , ");
                sbInboxQuery.Append("                        runmain.Subject , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    ( SELECT TaskName ");
                sbInboxQuery.Append("                                      FROM      PCMWFDEFTASK ");
                sbInboxQuery.Append("                                      WHERE     BizFlowID = a.BizFlowID ");
                sbInboxQuery.Append("                                                AND TaskID = a.TaskID ");
                sbInboxQuery.Append("                                    ) ");
                sbInboxQuery.Append("                          FROM      PCMWFRUNTASK a ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbInboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbInboxQuery.Append("                        ) AS LastAction , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    ExecuteUser ");
                sbInboxQuery.Append("                          FROM      PCMWFRUNTASK a ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbInboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbInboxQuery.Append("                        ) AS LastActionPIC , ");
                sbInboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbInboxQuery.Append("                                    CASE WHEN ( ExecuteDate IS NOT NULL ");
                sbInboxQuery.Append("                                                AND ExecuteDate <> '' ");
                sbInboxQuery.Append("                                              ) THEN ExecuteDate ");
                sbInboxQuery.Append("                                         ELSE InboundDate ");
                sbInboxQuery.Append("                                    END ");
                sbInboxQuery.Append("                          FROM      PCMWFRUNTASK a ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbInboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbInboxQuery.Append("                        ) AS LastActionDate , ");
                sbInboxQuery.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                sbInboxQuery.Append("                          FROM      PCMWFRUNMAIN ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                        ) AS StartDate , ");
                sbInboxQuery.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                sbInboxQuery.Append("                          FROM      PCMWFRUNMAIN ");
                sbInboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbInboxQuery.Append("                        ) AS EndDate ");
                // Tbl2 reads the running tables, so a RegID still present in PCMWFRUNMAIN and
                // PCMWFRUNBIZDATA is listed from there as well. An ID present in both the history
                // and running tables yields two rows.
                sbInboxQuery.Append("              FROM      PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                sbInboxQuery.Append("                        PHRPA0001 AS pers WITH ( NOLOCK ) , ");
                sbInboxQuery.Append("                        PCMWFRUNBIZDATA AS runbizdata WITH ( NOLOCK ) , ");
                sbInboxQuery.Append("                        PCMWFDEFBIZPROC AS defproc WITH ( NOLOCK ) ");
                sbInboxQuery.Append("              WHERE     runbizdata.RegID = runmain.RegID ");
                sbInboxQuery.Append("                         AND runmain.FlowType  in ( '500','200' ) ");
                sbInboxQuery.Append("                        AND defproc.Active = '1' ");
                sbInboxQuery.Append("                        AND defproc.BizProcessID = runbizdata.BizProcessID ");
                sbInboxQuery.Append("                        AND ( pers.EmployeeID = runmain.EmpIDAs ) ");
                sbInboxQuery.AppendFormat("                        AND pers.StartDate <= {0} ", datetimeNow);
                sbInboxQuery.AppendFormat("                        AND pers.EndDate >= {0} ", datetimeNow);
                sbInboxQuery.Append(" AND ");
                sbInboxQuery.AppendFormat(" runmain.RegID IN ( {0} ) ", idList);
                sbInboxQuery.Append(" ) AS Tbl2 ");
                sbInboxQuery.Append(" ) AS ARCHIVE ");

                // The filter text is appended after "AS ARCHIVE", so it binds to both SELECTs of
                // the union. The ORDER BY that follows sorts the whole union.
                var lstWhere = new List<WhereClause>();
                lstWhere = DictionaryData.Instance.GetWhereClauseByString(_paramsString);
                DbParameter[] inParams = new DbParameter[0];
                DbParameter[] outParams = new DbParameter[0];
                string whereClause;
                whereClause = dbHelper.ConstructSQLQueryWhereClause(lstWhere, ref inParams);

                if (lstWhere.Count > 0)
                {
                    sbInboxQuery.Append(whereClause);
                }

                sbInboxQuery.Append(" ORDER BY RegID DESC ");

                // Executes with the filter parameters from ConstructSQLQueryWhereClause. When no
                // RegID was found, this block is skipped and the empty list created at the start
                // is returned.
                lstResult = dbAccess.ExecuteToDictionary(inParams, ref outParams, sbInboxQuery.ToString(), ref msg);
            }

            return lstResult;
        }

        /// <summary>
        /// Returns open runs (WorkflowStatus 'U') in two steps, like the archive method but against
        /// the running tables only. ResultType "1" selects runs the user acts as. Any other value
        /// selects runs by others where the user's employee ID, position or groups appear in
        /// approval records, plus completed tasks where the user is the PIC employee. The second
        /// query loads display columns for those RegIDs, with no union and no FlowType filter on
        /// the header.
        /// </summary>
        public List<Dictionary<string, object>> PDSWFOUTBOX0002M(string _params)
        {
            IDatabase dbHelper = DatabaseFactory.Create();
            DataConfigSection dataConfiguration = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(dataConfiguration.DatabaseType, dataConfiguration.Server, dataConfiguration.Database, dataConfiguration.User, dataConfiguration.Password);

            List<Dictionary<string, object>> lstResult = new List<Dictionary<string, object>>();

            var datetimeNow = ES.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            var sbQuery = new StringBuilder();
            var sbOutboxQuery = new StringBuilder();
            List<string> lstRunningID = new List<string>();

            IWorkFlow WFSvc = new WorkFlowImplementation();
            WorkFlowInbox WFSvcInbox = new WorkFlowInbox();

            var msg = string.Empty;
            var token = string.Empty;
            var resultType = string.Empty;
            string _paramsString = string.Empty;
            // As in the archive method, Token and ResultType entries are both removed from a
            // running copy, and the remainder becomes the filter.
            _paramsString = _params;
            string[] entries = _params.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < entries.Length; i++)
            {
                if (entries[i].Contains("Token"))
                {
                    string entry = entries[i];
                    _paramsString = _paramsString.Replace(entry, "");

                    var startIndex = entry.IndexOf("[") + 1;
                    var endIndex = entry.IndexOf("]");
                    var index = entry.Substring(startIndex, endIndex - startIndex);
                    string[] parts = entry.Split(new[] { "[" + index + "]" }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length == 2)
                    {
                        token = parts[1];
                    }
                }

                if (entries[i].Contains("ResultType"))
                {
                    string entry = entries[i];
                    _paramsString = _paramsString.Replace(entry, "");

                    var startIndex = entry.IndexOf("[") + 1;
                    var endIndex = entry.IndexOf("]");
                    var index = entry.Substring(startIndex, endIndex - startIndex);
                    string[] parts = entry.Split(new[] { "[" + index + "]" }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length == 2)
                    {
                        resultType = parts[1];
                    }
                }
            }

            // No token means no user can be resolved, so the result is empty.
            if (string.IsNullOrWhiteSpace(token))
                return lstResult;


            UserData user = UserData.GetByToken(token);
            var userLogin = WFSvc.GetUserLogin(user);

            List<WhereClause> whereClauseCustomGroup = new List<WhereClause>();
            whereClauseCustomGroup.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = userLogin.emp_id
            });
            var lstCustomGroup = dbHelper.GetData("PCMWFCUSTGRUPAPPR", whereClauseCustomGroup);

            List<string> lstRoleID = new List<string>();
            foreach (var item in lstCustomGroup)
            {
                lstRoleID.Add(item["RoleID"].ToString());
            }

            string positionApproval = WFSvcInbox.GetPositionOfEmp(userLogin.emp_id);

            // The two halves differ only in EmpIDCreate = versus !=, so together they list every
            // open run where the user is EmpIDAs, whoever created it. A NULL EmpIDCreate fails
            // both tests, so such a run is left out.
            if (resultType == "1")
            {
                sbQuery.Clear();
                sbQuery.Append(" SELECT DISTINCT runmain.RegID ");
                sbQuery.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) ");
                sbQuery.AppendFormat("  WHERE runmain.EmpIDCreate = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("    AND runmain.EmpIDAs = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("          AND runmain.WorkflowStatus = 'U' ");
                sbQuery.Append(" UNION ALL ");
                sbQuery.Append(" SELECT DISTINCT runmain.RegID ");
                sbQuery.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) ");
                sbQuery.AppendFormat("  WHERE runmain.EmpIDCreate != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("    AND runmain.EmpIDAs = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("          AND runmain.WorkflowStatus = 'U' ");

                var lstRunningDataOwnSelfMe = dbHelper.GetDataDictionaryByQuery(sbQuery.ToString(), ref msg);

                foreach (var row in lstRunningDataOwnSelfMe)
                {
                    lstRunningID.Add(row["RegID"].ToString());
                }
            }
            else
            {
                sbQuery.Clear();
                // This query has the same shape as the archive approval query but runs on
                // PCMWFRUNMAIN, PCMWFRUNTASK and PCMWFRUNAPPR with status 'U'. The position term
                // uses {0} twice with one argument, so the column test and the blank guard see the
                // same escaped value.
                sbQuery.Append(" SELECT DISTINCT runtask.RegID ");
                sbQuery.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFRUNAPPR AS runapv WITH ( NOLOCK ) ");
                sbQuery.Append("  WHERE runmain.WorkflowStatus = 'U' ");
                sbQuery.Append("    AND runtask.RegID = runmain.RegID ");
                sbQuery.Append("    AND runapv.RegID = runtask.RegID ");
                sbQuery.Append("    AND runapv.Sequence = runtask.Sequence ");
                sbQuery.AppendFormat("   AND ( runmain.EmpIDCreate != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("     AND runmain.EmpIDAs != '{0}' ) ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("   AND ( ( runapv.EmployeeID = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("      AND '{0}' != '' ) ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat(" OR ( runapv.Position = '{0}' AND '{0}' != '' ) ", SqlLiteral(positionApproval));
                foreach (var roleID in lstRoleID)
                {
                    if (!string.IsNullOrWhiteSpace(roleID))
                    {
                        sbQuery.AppendFormat(" OR runapv.Groups = '{0}' ", SqlLiteral(roleID));
                    }
                }
                sbQuery.Append("                           ) ");
                sbQuery.Append(" UNION ALL ");
                // The second half requires the user to be the PIC employee on a task with
                // TaskStatus 'C', with an approval record at the same Sequence that names another
                // employee or matches the position or a group.
                sbQuery.Append(" SELECT DISTINCT runtask.RegID ");
                sbQuery.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFRUNAPPR AS runapv WITH ( NOLOCK ) , ");
                sbQuery.Append("        PCMWFRUNPIC AS runpic WITH ( NOLOCK ) ");
                sbQuery.Append("  WHERE runmain.WorkflowStatus = 'U' ");
                sbQuery.Append("    AND runtask.RegID = runmain.RegID ");
                sbQuery.Append("    AND runapv.RegID = runtask.RegID ");
                sbQuery.Append("    AND runpic.RegID = runapv.RegID ");
                sbQuery.Append("    AND runpic.Sequence = runapv.Sequence ");
                sbQuery.Append("    AND runapv.Sequence = runtask.Sequence ");
                sbQuery.AppendFormat("  AND runmain.EmpIDCreate != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("  AND runmain.EmpIDAs != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.Append("  AND runtask.TaskStatus = 'C' ");
                sbQuery.AppendFormat(" AND runpic.PICEmpID = '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat(" AND ( ( runapv.EmployeeID != '{0}' ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat("     AND '{0}' != '' ) ", SqlLiteral(userLogin.emp_id));
                sbQuery.AppendFormat(" OR ( runapv.position = '{0}' AND '{0}' != '' ) ", SqlLiteral(positionApproval));
                foreach (var roleID in lstRoleID)
                {
                    if (!string.IsNullOrWhiteSpace(roleID))
                    {
                        sbQuery.AppendFormat(" OR runapv.Groups = '{0}' ", SqlLiteral(roleID));
                    }
                }
                sbQuery.Append("                           ) ");

                var lstRunningDataApproval = dbHelper.GetDataDictionaryByQuery(sbQuery.ToString(), ref msg);

                foreach (var row in lstRunningDataApproval)
                {
                    lstRunningID.Add(row["RegID"].ToString());
                }
            }

            // Skipped when no RegID was found, for the same reason as in the archive method: the
            // joined ID list would be empty.
            if (lstRunningID.Count() > 0)
            {
                // A single derived table, Tbl, so the appended filter and the ORDER BY refer to
                // its output column names. Unlike the archive query, there is no FlowType
                // condition on the header.
                sbOutboxQuery.Append(" SELECT  * FROM ( SELECT DISTINCT ");
                sbOutboxQuery.Append("                        runmain.CreateDate , ");
                sbOutboxQuery.Append("                        runmain.ChangeDate , ");
                sbOutboxQuery.Append("                        runmain.BizProcID , ");
                sbOutboxQuery.Append("                        defproc.BizProcessName , ");
                sbOutboxQuery.Append("                        runmain.RegID , ");
                sbOutboxQuery.Append("                        runmain.TaskIDLast AS TaskIDRun , ");
                sbOutboxQuery.Append("                        runmain.BizflowID AS BizFlowID , ");
                sbOutboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbOutboxQuery.Append("                                    defwf.BizFlowName ");
                sbOutboxQuery.Append("                          FROM      PCMWFDEFBIZFLOW AS defwf WITH ( NOLOCK ) ");
                sbOutboxQuery.Append("                          WHERE     defwf.BizFlowID = runmain.BizflowID ");
                sbOutboxQuery.Append("                                    AND defwf.Active = '1' ");
                sbOutboxQuery.Append("                        ) AS BizFlowName , ");
                sbOutboxQuery.Append("                        0 Sequence , ");
                sbOutboxQuery.Append("                        runmain.EmpIDCreate AS RequesterID , ");
                sbOutboxQuery.Append("                        runmain.EmpIDCreate + ' - ' ");
                sbOutboxQuery.Append("                        + ( SELECT TOP ( 1 ) ");
                sbOutboxQuery.Append("                                    p.FullName ");
                sbOutboxQuery.Append("                            FROM    PHRPA0001 AS p WITH ( NOLOCK ) ");
                sbOutboxQuery.AppendFormat("                      WHERE   p.StartDate <= {0} ", datetimeNow);
                sbOutboxQuery.AppendFormat("                          AND p.EndDate >= {0} ", datetimeNow);
                sbOutboxQuery.Append("                         AND EmployeeID = runmain.EmpIDCreate ) AS RequesterIDName , ");
                sbOutboxQuery.Append("                        runmain.EmpIDAs AS OnBehalf , ");
                sbOutboxQuery.Append("                        runmain.EmpIDAs + ' - ' + pers.FullName AS OnBehalfName , ");
                sbOutboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbOutboxQuery.Append("                                    deftask.TaskName ");
                sbOutboxQuery.Append("                          FROM      PCMWFDEFTASK AS deftask WITH ( NOLOCK ) ");
                sbOutboxQuery.Append("                          WHERE     deftask.TaskID = runmain.TaskIDLast ");
                sbOutboxQuery.Append("                                AND deftask.BizFlowID = runmain.BizflowID ");
                sbOutboxQuery.Append("                                    AND deftask.Active = '1' ) AS TaskName , ");
                sbOutboxQuery.Append("                        runmain.Description , ");
                sbOutboxQuery.Append("                        runmain.Subject , ");
                sbOutboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbOutboxQuery.Append("                                    ( SELECT TaskName ");
                sbOutboxQuery.Append("                                      FROM      PCMWFDEFTASK ");
                sbOutboxQuery.Append("                                      WHERE     BizFlowID = a.BizFlowID ");
                sbOutboxQuery.Append("                                                AND TaskID = a.TaskID ");
                sbOutboxQuery.Append("                                    ) ");
                sbOutboxQuery.Append("                          FROM      PCMWFRUNTASK a ");
                sbOutboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbOutboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbOutboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbOutboxQuery.Append("                        ) AS LastAction , ");
                sbOutboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbOutboxQuery.Append("                                    ExecuteUser ");
                sbOutboxQuery.Append("                          FROM      PCMWFRUNTASK a ");
                sbOutboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbOutboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbOutboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbOutboxQuery.Append("                        ) AS LastActionPIC , ");
                sbOutboxQuery.Append("                        ( SELECT TOP ( 1 ) ");
                sbOutboxQuery.Append("                                    CASE WHEN ( ExecuteDate IS NOT NULL ");
                sbOutboxQuery.Append("                                                AND ExecuteDate <> '' ");
                sbOutboxQuery.Append("                                              ) THEN ExecuteDate ");
                sbOutboxQuery.Append("                                         ELSE InboundDate ");
                sbOutboxQuery.Append("                                    END ");
                sbOutboxQuery.Append("                          FROM      PCMWFRUNTASK a ");
                sbOutboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbOutboxQuery.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbOutboxQuery.Append("                          ORDER BY  a.Sequence DESC ");
                sbOutboxQuery.Append("                        ) AS LastActionDate , ");
                sbOutboxQuery.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                sbOutboxQuery.Append("                          FROM      PCMWFRUNMAIN ");
                sbOutboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbOutboxQuery.Append("                        ) AS StartDate , ");
                sbOutboxQuery.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                sbOutboxQuery.Append("                          FROM      PCMWFRUNMAIN ");
                sbOutboxQuery.Append("                          WHERE     RegID = runmain.RegID ");
                sbOutboxQuery.Append("                        ) AS EndDate ");
                sbOutboxQuery.Append("              FROM      PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                sbOutboxQuery.Append("                        PHRPA0001 AS pers WITH ( NOLOCK ) , ");
                sbOutboxQuery.Append("                        PCMWFRUNBIZDATA AS runbizdata WITH ( NOLOCK ) , ");
                sbOutboxQuery.Append("                        PCMWFDEFBIZPROC AS defproc WITH ( NOLOCK ) ");
                sbOutboxQuery.Append("              WHERE     runbizdata.RegID = runmain.RegID ");
                sbOutboxQuery.Append("                        AND defproc.Active = '1' ");
                sbOutboxQuery.Append("                        AND defproc.BizProcessID = runbizdata.BizProcessID ");
                sbOutboxQuery.Append("                        AND ( pers.EmployeeID = runmain.EmpIDAs ) ");
                sbOutboxQuery.AppendFormat("                        AND pers.StartDate <= {0} ", datetimeNow);
                sbOutboxQuery.AppendFormat("                        AND pers.EndDate >= {0} ", datetimeNow);
                sbOutboxQuery.Append(" AND ");

                string idList = "";
                foreach (var regID in lstRunningID)
                {
                    idList = idList + "," + regID;
                }
                // Same comma join as in the archive method: ["7"] gives ",7" and then "7".
                idList = idList.Substring(1, idList.Length - 1);
                sbOutboxQuery.AppendFormat(" runmain.RegID IN ( {0} ) ", idList);

                sbOutboxQuery.Append(" ) AS Tbl ");

                var lstWhere = new List<WhereClause>();
                lstWhere = DictionaryData.Instance.GetWhereClauseByString(_paramsString);
                DbParameter[] inParams = new DbParameter[0];
                DbParameter[] outParams = new DbParameter[0];
                string whereClause;
                whereClause = dbHelper.ConstructSQLQueryWhereClause(lstWhere, ref inParams);

                if (lstWhere.Count > 0)
                {
                    sbOutboxQuery.Append(whereClause);
                }

                sbOutboxQuery.Append(" ORDER BY RegID DESC ");

                // Runs the outbox query with the filter parameters. The list is returned empty
                // when the ID step found nothing.
                lstResult = dbAccess.ExecuteToDictionary(inParams, ref outParams, sbOutboxQuery.ToString(), ref msg);
            }

            return lstResult;
        }

        /// <summary>
        /// Returns FlowType '900' runs involving the token's user, combining two sources with UNION
        /// ALL inside the INBOX common table expression. The first source is pending PIC
        /// assignments on '900' tasks, matched as in the inbox query. The second is headers with
        /// FlowType '900' whose Sequence '1' task is also '900' and where the user is the acting or
        /// creating employee or user. Like the inbox method, it sets a leave flag from PHRPA0018
        /// and returns an empty list when there is no token.
        /// </summary>
        public List<Dictionary<string, object>> PDSWFDRAFT0002M(string _params)
        {
            IDatabase dbHelper = DatabaseFactory.Create();
            DataConfigSection dataConfiguration = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(dataConfiguration.DatabaseType, dataConfiguration.Server, dataConfiguration.Database, dataConfiguration.User, dataConfiguration.Password);

            List<Dictionary<string, object>> lstResult = new List<Dictionary<string, object>>();

            var datetimeNow = ES.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            var leaveFlag = "N";
            var msg = string.Empty;

            IWorkFlow WFSvc = new WorkFlowImplementation();
            WorkFlowInbox WFSvcInbox = new WorkFlowInbox();

            var token = string.Empty;
            string _paramsString = string.Empty;

            string[] entries = _params.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < entries.Length; i++)
            {
                if (entries[i].Contains("Token"))
                {
                    string entry = entries[i];
                    // As in the inbox method, the Token entry is removed from the original string
                    // each time, and the result is the filter text.
                    _paramsString = _params.Replace(entry, "");

                    var startIndex = entry.IndexOf("[") + 1;
                    var endIndex = entry.IndexOf("]");
                    var index = entry.Substring(startIndex, endIndex - startIndex);
                    string[] parts = entry.Split(new[] { "[" + index + "]" }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length == 2)
                    {
                        token = parts[1];
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(token))
                return lstResult;

            UserData user = UserData.GetByToken(token);
            var userLogin = WFSvc.GetUserLogin(user);

            List<WhereClause> whereClauseCustomGroup = new List<WhereClause>();
            whereClauseCustomGroup.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = userLogin.emp_id
            });
            var lstCustomGroup = dbHelper.GetData("PCMWFCUSTGRUPAPPR", whereClauseCustomGroup);

            List<string> lstRoleID = new List<string>();
            foreach (var item in lstCustomGroup)
            {
                lstRoleID.Add(item["RoleID"].ToString());
            }

            string positionApproval = WFSvcInbox.GetPositionOfEmp(userLogin.emp_id);

            // Same PHRPA0018 check as in the inbox method. Only whether any row exists is used.
            var whereClauseCmd = new List<WhereClause>();
            whereClauseCmd.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = userLogin.emp_id
            });
            whereClauseCmd.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LesserThanOrEqual,
                TargetValue = datetimeNow
            });
            whereClauseCmd.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterThanOrEqual,
                TargetValue = datetimeNow
            });
            var lstCMD = dbHelper.GetData("PHRPA0018", whereClauseCmd);

            if (lstCMD.Count() > 0)
            {
                leaveFlag = "Y";
            }

            var sbInboxQuery = new StringBuilder();

            sbInboxQuery.Append(" WITH INBOX ");
            // The first half mirrors the inbox query, except that it joins PCMWFDEFBIZPROC on
            // BizProcessID, returns BizProcessName, and keeps only tasks whose FlowType is '900'.
            sbInboxQuery.Append(" AS ( SELECT  * FROM ( SELECT DISTINCT ");
            sbInboxQuery.Append("           runmain.CreateDate , ");
            sbInboxQuery.Append("           runmain.ChangeDate , ");
            sbInboxQuery.Append("           runmain.BizProcID , ");
            sbInboxQuery.Append("           defproc.BizProcessName , ");
            sbInboxQuery.Append("           runpic.RegID , ");
            sbInboxQuery.Append("           runtask.TaskIDRun , ");
            sbInboxQuery.Append("           runtask.BizFlowIDRun AS BizFlowID , ");
            sbInboxQuery.Append("           ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                    defwf.BizFlowName ");
            sbInboxQuery.Append("             FROM   PCMWFDEFBIZFLOW AS defwf WITH ( NOLOCK ) ");
            sbInboxQuery.Append("            WHERE   defwf.BizFlowID = runtask.BizFlowIDRun ");
            sbInboxQuery.Append("                    AND defwf.Active = '1' ");
            sbInboxQuery.Append("           ) AS BizFlowName , ");
            sbInboxQuery.Append("           runtask.Sequence , ");
            sbInboxQuery.Append("           runmain.EmpIDCreate AS RequesterID , ");
            sbInboxQuery.Append("           runmain.EmpIDCreate + ' - ' ");
            sbInboxQuery.Append("           + ( SELECT TOP ( 1 ) p.FullName ");
            sbInboxQuery.Append("               FROM    PHRPA0001 AS p WITH ( NOLOCK ) ");
            // Here the date is written inside quotes, so PHRPA0001 dates are compared with a
            // string literal holding the DatetimeToDateStrDB8 text.
            sbInboxQuery.AppendFormat("         WHERE   p.StartDate <= '{0}' ", datetimeNow);
            sbInboxQuery.AppendFormat("             AND p.EndDate >= '{0}' ", datetimeNow);
            sbInboxQuery.Append("                   AND EmployeeID = runmain.EmpIDCreate ");
            sbInboxQuery.Append("             ) AS RequesterIDName , ");
            sbInboxQuery.Append("           runmain.EmpIDAs AS OnBehalf , ");
            sbInboxQuery.Append("           runmain.EmpIDAs + ' - ' + pers.FullName AS OnBehalfName , ");
            sbInboxQuery.Append("           ( SELECT TOP ( 1 ) deftask.TaskName ");
            sbInboxQuery.Append("             FROM      PCMWFDEFTASK AS deftask WITH ( NOLOCK ) ");
            sbInboxQuery.Append("             WHERE     deftask.TaskID = runtask.TaskIDRun ");
            sbInboxQuery.Append("                   AND deftask.BizFlowID = runtask.BizFlowIDRun ");
            sbInboxQuery.Append("                    AND deftask.Active = '1' ");
            sbInboxQuery.Append("           ) AS TaskName , ");
            sbInboxQuery.Append("           runpic.PICUser AS PIC , ");
            sbInboxQuery.Append("           runmain.Description , ");
            sbInboxQuery.Append("           runmain.Subject , ");
            sbInboxQuery.Append("           ( SELECT TOP ( 1 ) ( SELECT TaskName ");
            sbInboxQuery.Append("                                 FROM  PCMWFDEFTASK ");
            sbInboxQuery.Append("                                 WHERE BizFlowID = a.BizFlowID ");
            sbInboxQuery.Append("                                   AND TaskID = a.TaskID ) ");
            sbInboxQuery.Append("                 FROM PCMWFRUNTASK a ");
            sbInboxQuery.Append("                WHERE RegID = runmain.RegID ");
            sbInboxQuery.Append("                   AND a.FlowType IN ( '200', '400' ) ");
            sbInboxQuery.Append("           ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("           ) AS LastAction , ");
            sbInboxQuery.Append("           ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                    ExecuteUser ");
            sbInboxQuery.Append("             FROM      PCMWFRUNTASK a ");
            sbInboxQuery.Append("             WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("                    AND a.FlowType IN ( '200', '400' )");
            sbInboxQuery.Append("          ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("        ) AS LastActionPIC , ");
            sbInboxQuery.Append("        ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                    CASE WHEN ( ExecuteDate IS NOT NULL ");
            sbInboxQuery.Append("                                AND ExecuteDate <> '' ");
            sbInboxQuery.Append("                              ) THEN ExecuteDate ");
            sbInboxQuery.Append("                         ELSE InboundDate ");
            sbInboxQuery.Append("                    END ");
            sbInboxQuery.Append("          FROM      PCMWFRUNTASK a ");
            sbInboxQuery.Append("          WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("                    AND a.FlowType IN ( '200', '400' ) ");
            sbInboxQuery.Append("          ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("        ) AS LastActionDate , ");
            sbInboxQuery.Append("        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
            sbInboxQuery.Append("          FROM      PCMWFRUNMAIN ");
            sbInboxQuery.Append("          WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("        ) AS StartDate , ");
            sbInboxQuery.Append("        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
            sbInboxQuery.Append("          FROM      PCMWFRUNMAIN ");
            sbInboxQuery.Append("          WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("        ) AS EndDate , ");
            sbInboxQuery.AppendFormat("        '{0}' AS leave ", leaveFlag);
            sbInboxQuery.Append(" FROM   PCMWFRUNPIC AS runpic WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("        PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("        PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("        PHRPA0001 AS pers WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("        PCMWFDEFBIZPROC AS defproc WITH ( NOLOCK ) ");
            sbInboxQuery.Append(" WHERE  ( runpic.IsExecute = '0' ");
            sbInboxQuery.Append("          OR runpic.IsExecute IS NULL )");
            sbInboxQuery.Append("        AND ( ( runpic.PICUser != '' ");
            sbInboxQuery.AppendFormat("                AND runpic.PICUser = '{0}' )", SqlLiteral(userLogin.user_id));
            sbInboxQuery.Append("              OR ( runpic.PICEmpID != '' ");
            sbInboxQuery.AppendFormat("                AND runpic.PICEmpID = '{0}' )", SqlLiteral(userLogin.emp_id));
            if (!string.IsNullOrWhiteSpace(positionApproval))
            {
                sbInboxQuery.AppendFormat(" OR (runpic.PICPosition != '' AND runpic.PICPosition = '{0}' ) ", SqlLiteral(positionApproval));
            }
            foreach (var item in lstRoleID)
            {
                sbInboxQuery.AppendFormat(" OR (runpic.PICGroup != '' AND runpic.PICGroup = '{0}' ) ", SqlLiteral(item));
            }
            sbInboxQuery.Append("                           ) ");
            sbInboxQuery.Append("        AND defproc.Active = '1' ");
            sbInboxQuery.Append("        AND runtask.RegID = runpic.RegID ");
            sbInboxQuery.Append("        AND runtask.Sequence = runpic.Sequence ");
            sbInboxQuery.Append("        AND pers.EmployeeID = runmain.EmpIDAs ");
            sbInboxQuery.Append("        AND runmain.RegID = runpic.RegID ");
            sbInboxQuery.AppendFormat("        AND pers.StartDate <= '{0}' ", datetimeNow);
            sbInboxQuery.AppendFormat("        AND pers.EndDate >= '{0}' ", datetimeNow);
            sbInboxQuery.Append("              AND defproc.BizProcessID = runmain.BizprocID ");
            // Only FlowType '900' tasks pass this half. A NULL FlowType does not pass, because
            // NULL = '900' is not true.
            sbInboxQuery.Append("        AND runtask.FlowType = '900' ");
            // UNION ALL matches columns by position, so this second select must return the same
            // number of columns in the same order, and the names come from the first half.
            // DISTINCT works within each half only, so a registration that matches both halves
            // yields two rows.
            sbInboxQuery.Append(" UNION ALL ");
            sbInboxQuery.Append(" SELECT DISTINCT runmain.CreateDate , ");
            sbInboxQuery.Append("        runmain.ChangeDate , ");
            // BizProcID comes from PCMWFRUNBIZDATA here, not from the header as in the first half.
            sbInboxQuery.Append("        rundata.BizProcessID AS BizProcID , ");
            sbInboxQuery.Append("        defproc.BizProcessName , ");
            sbInboxQuery.Append("        runmain.RegID , ");
            sbInboxQuery.Append("        runtask.TaskIDRun , ");
            sbInboxQuery.Append("        runtask.BizFlowIDRun AS BizFlowID , ");
            sbInboxQuery.Append("        ( SELECT TOP ( 1 ) defwf.BizFlowName ");
            sbInboxQuery.Append("          FROM   PCMWFDEFBIZFLOW AS defwf WITH ( NOLOCK ) ");
            sbInboxQuery.Append("          WHERE  defwf.BizFlowID = runtask.BizFlowIDRun ");
            sbInboxQuery.Append("                AND defwf.Active = '1' ");
            sbInboxQuery.Append("        ) AS BizFlowName , ");
            sbInboxQuery.Append("        runtask.Sequence , ");
            sbInboxQuery.Append("        runmain.EmpIDCreate AS RequesterID , ");
            sbInboxQuery.Append("        runmain.EmpIDCreate + ' - ' ");
            sbInboxQuery.Append("        + ( SELECT TOP ( 1 ) p.FullName ");
            sbInboxQuery.Append("            FROM    PHRPA0001 AS p WITH ( NOLOCK ) ");
            sbInboxQuery.AppendFormat("      WHERE   p.StartDate <= '{0}' ", datetimeNow);
            sbInboxQuery.AppendFormat("          AND p.EndDate >= '{0}' ", datetimeNow);
            sbInboxQuery.Append("                AND EmployeeID = runmain.EmpIDCreate ");
            sbInboxQuery.Append("          ) AS RequesterIDName , ");
            sbInboxQuery.Append("        runmain.EmpIDAs AS OnBehalf , ");
            // OnBehalfName here comes from a subquery rather than a join. A run whose acting
            // employee has no PHRPA0001 row valid today is therefore kept, with a NULL name under
            // SQL Server's default null concatenation. The first half would drop such a run.
            sbInboxQuery.Append("        runmain.EmpIDAs + ' - ' ");
            sbInboxQuery.Append("        + ( SELECT TOP ( 1 ) p.FullName ");
            sbInboxQuery.Append("            FROM    PHRPA0001 AS p WITH ( NOLOCK ) ");
            sbInboxQuery.AppendFormat("      WHERE   p.StartDate <= '{0}' ", datetimeNow);
            sbInboxQuery.AppendFormat("          AND p.EndDate >= '{0}' ", datetimeNow);
            sbInboxQuery.Append("                AND EmployeeID = runmain.EmpIDAs ");
            sbInboxQuery.Append("          ) AS OnBehalfName , ");
            sbInboxQuery.Append("        ( SELECT TOP ( 1 ) deftask.TaskName ");
            sbInboxQuery.Append("          FROM      PCMWFDEFTASK AS deftask WITH ( NOLOCK ) ");
            sbInboxQuery.Append("          WHERE     deftask.TaskID = runtask.TaskIDRun ");
            sbInboxQuery.Append("                    AND deftask.BizFlowID = runtask.BizFlowIDRun ");
            sbInboxQuery.Append("                    AND deftask.Active = '1' ");
            sbInboxQuery.Append("        ) AS TaskName , ");
            // PIC is the header's creating user, because this half does not read PCMWFRUNPIC.
            sbInboxQuery.Append("        runmain.UserCreate AS PIC , ");
            sbInboxQuery.Append("        runmain.Description , ");
            sbInboxQuery.Append("        runmain.Subject , ");
            sbInboxQuery.Append("        ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                    ( SELECT    TaskName ");
            sbInboxQuery.Append("                      FROM      PCMWFDEFTASK ");
            sbInboxQuery.Append("                      WHERE     BizFlowID = a.BizFlowID ");
            sbInboxQuery.Append("                                AND TaskID = a.TaskID )");
            sbInboxQuery.Append("          FROM      PCMWFRUNTASK a ");
            sbInboxQuery.Append("          WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("                    AND a.FlowType IN ( '200', '400' ) ");
            sbInboxQuery.Append("          ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("        ) AS LastAction , ");
            sbInboxQuery.Append("        ( SELECT TOP ( 1 ) ExecuteUser ");
            sbInboxQuery.Append("          FROM      PCMWFRUNTASK a ");
            sbInboxQuery.Append("          WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("                    AND a.FlowType IN ( '200', '400' ) ");
            sbInboxQuery.Append("          ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("        ) AS LastActionPIC , ");
            sbInboxQuery.Append("        ( SELECT TOP ( 1 ) ");
            sbInboxQuery.Append("                    CASE WHEN ( ExecuteDate IS NOT NULL ");
            sbInboxQuery.Append("                                AND ExecuteDate <> '' ");
            sbInboxQuery.Append("                              ) THEN ExecuteDate ");
            sbInboxQuery.Append("                         ELSE InboundDate ");
            sbInboxQuery.Append("                    END ");
            sbInboxQuery.Append("          FROM      PCMWFRUNTASK a ");
            sbInboxQuery.Append("          WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("                    AND a.FlowType IN ( '200', '400' ) ");
            sbInboxQuery.Append("          ORDER BY  a.Sequence DESC ");
            sbInboxQuery.Append("        ) AS LastActionDate , ");
            sbInboxQuery.Append("        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
            sbInboxQuery.Append("          FROM      PCMWFRUNMAIN ");
            sbInboxQuery.Append("          WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("        ) AS StartDate , ");
            sbInboxQuery.Append("        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
            sbInboxQuery.Append("          FROM      PCMWFRUNMAIN ");
            sbInboxQuery.Append("          WHERE     RegID = runmain.RegID ");
            sbInboxQuery.Append("        ) AS EndDate , ");
            sbInboxQuery.AppendFormat("        '{0}' AS leave ", leaveFlag);
            sbInboxQuery.Append(" FROM   PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) ,");
            sbInboxQuery.Append("        PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("        PCMWFRUNBIZDATA AS rundata WITH ( NOLOCK ) , ");
            sbInboxQuery.Append("        PCMWFDEFBIZPROC AS defproc WITH ( NOLOCK ) ");
            sbInboxQuery.Append(" WHERE  defproc.BizProcessID = rundata.BizProcessID ");
            sbInboxQuery.Append("        AND rundata.RegID = runmain.RegID ");
            sbInboxQuery.Append("        AND runmain.FlowType = '900' ");
            sbInboxQuery.Append("        AND runtask.RegID = runmain.RegID ");
            // Joining only the Sequence '1' task ties TaskIDRun and the task names to that task,
            // rather than producing one row for every task of the run.
            sbInboxQuery.Append("        AND runtask.Sequence = '1' ");
            sbInboxQuery.Append("        AND runtask.FlowType = '900' ");
            // There is no PIC, position or group test here. A header matches when the user is its
            // acting or creating employee, or its acting or creating user, and the four terms are
            // ORed inside one parenthesised group.
            sbInboxQuery.AppendFormat("        AND ( runmain.EmpIDAs = '{0}' ", SqlLiteral(userLogin.emp_id));
            sbInboxQuery.AppendFormat("              OR runmain.EmpIDCreate = '{0}' ", SqlLiteral(userLogin.emp_id));
            sbInboxQuery.AppendFormat("              OR runmain.UserAs = '{0}' ", SqlLiteral(userLogin.user_id));
            sbInboxQuery.AppendFormat("              OR runmain.UserCreate = '{0}' )", SqlLiteral(userLogin.user_id));
            sbInboxQuery.Append("           ) AS INBOX_DISTINCT ");
            sbInboxQuery.Append("   ) ");
            sbInboxQuery.Append(" SELECT * FROM INBOX ");

            var lstWhere = new List<WhereClause>();
            // The filter is built and appended as in the inbox method, after SELECT * FROM INBOX,
            // so it refers to the CTE's output column names.
            lstWhere = DictionaryData.Instance.GetWhereClauseByString(_paramsString);
            DbParameter[] inParams = new DbParameter[0];
            DbParameter[] outParams = new DbParameter[0];
            string whereClause;
            whereClause = dbHelper.ConstructSQLQueryWhereClause(lstWhere, ref inParams);

            if (lstWhere.Count > 0)
            {
                sbInboxQuery.Append(whereClause);
            }

            sbInboxQuery.Append(" ORDER BY RegID DESC ");

            lstResult = dbAccess.ExecuteToDictionary(inParams, ref outParams, sbInboxQuery.ToString(), ref msg);
            return lstResult;
        }

        public List<Dictionary<string, object>> PDSTRANSITEMS(string _params)
        {
            IDatabase dbHelper = DatabaseFactory.Create();

            string msg = string.Empty;
            List<Dictionary<string, object>> lstResult = new List<Dictionary<string, object>>();

            // A null argument becomes an empty string, and single quotes are doubled before the
            // value goes inside N'…', the Unicode string literal form. For example, ab'c is sent
            // as @itemType=N'ab''c'.
            string query = "EXEC dbo.GetTransItemByItemType @itemType=N'" + (_params ?? string.Empty).Replace("'", "''") + "'";

            var lstQuery = dbHelper.GetDataDictionaryByQuery(query, ref msg);

            // Returns a new list holding the rows copied by ToList when there are any, and
            // otherwise the empty list created above.
            if (lstQuery.Count() > 0)
            {
                lstResult = lstQuery.ToList();
            }

            return lstResult;
        }
    }
}
