/*
 * Reads HR, workflow, menu and file data for a mobile client and returns it as rows of
 * column-name/value dictionaries, as single strings, or as resized image bytes. The one shared
 * instance keeps an IDatabase for lookups built from WhereClause lists, while many methods open
 * their own DbAccess from the configuration section and run SQL Server text assembled by
 * concatenation, with caller-supplied text passed through EscapeSqlLiteral. Most date filters take
 * today's date from DateConverter and keep rows whose StartDate to EndDate range covers it. The
 * image methods chain GetImage (user to file name) with GetDataFile (file name to stored bytes)
 * before scaling. GetDefBizDataByTaskId runs its field query first and then hands the rows to
 * ProcessComboBox, which fills in their FixedValue.
 */
using SoldeVex.SolreraES.Core.Application.Message;
using SoldeVex.SolreraES.Core.Util;
using SoldeVex.SolreraES.Data.Access;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Data.SqlTypes;
namespace SoldeVex.Mobile.Element
{
    /// <summary>
    /// Reachable only through Instance, because the constructor is private, so all callers share
    /// the one object and its db field.
    /// </summary>
    public class GetData
    {
        /// <summary>
        /// Created once in the constructor by DatabaseFactory. Methods that declare a local
        /// variable named db hide this field and work on a fresh IDatabase instead.
        /// </summary>
        private IDatabase db;
        private static GetData instance = null;
        public static GetData Instance
        {
            get
            {
                // The instance is built on the first read of Instance, so no database object is
                // created until some caller needs one.
                if (instance == null)
                    instance = new GetData();
                return instance;
            }
        }
        private GetData()
        {
            db = DatabaseFactory.Create();
        }
        /// <summary>
        /// Passes the call to the data-layer GetData class of the same name. The image methods
        /// below read the FileData column of the first row it returns as the stored file bytes.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetDataFile(string FileName)
        {
            SoldeVex.SolreraES.Data.Element.GetData getdata = new SoldeVex.SolreraES.Data.Element.GetData();
            return getdata.GetDataFile(FileName);
        }
        /// <summary>
        /// The data layer fills a numeric id and an alphabetic id through ref arguments, and the
        /// alphabetic one wins whenever it is non-empty. For example, maxid 41 with an empty
        /// maxid_alphabet gives "41", while any non-empty maxid_alphabet is returned unchanged.
        /// </summary>
        public string GetMaxIdFile(string tbl)
        {
            int maxid = 0;
            string maxid_alphabet = "";
            SoldeVex.SolreraES.Data.Element.GetData getdata = new SoldeVex.SolreraES.Data.Element.GetData();
            getdata.GetMaxIdFileCatalog(ref maxid, ref maxid_alphabet);
            string val = string.Empty;
            if (!string.IsNullOrEmpty(maxid_alphabet))
            {
                val = maxid_alphabet;
            }
            else
            {
                val = maxid.ToString();
            }
            return val;
        }

        /// <summary>
        /// Same as GetStorePagingAuth, with an empty string passed as the menu id.
        /// </summary>
        public IEnumerable<Dictionary<string, string>> GetStorePaging(string tableName, string param, string Token, int page, int start, int limit, ref int TotalCount)
        {
            return GetStorePagingAuth(tableName, param, "", Token, page, start, limit, ref TotalCount);
        }
        /// <summary>
        /// Loads every matching row, stores their count in TotalCount, and returns one page of them
        /// chosen by start and limit. Catalog TableType "01" reads the table directly with a where
        /// list parsed from param. Any other type runs the catalog's StoreTable through StoreData,
        /// with param as its single argument and Token passed along.
        /// </summary>
        public IEnumerable<Dictionary<string, string>> GetStorePagingAuth(string tableName, string param, string menuId, string Token, int page, int start, int limit, ref int TotalCount)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            string query = string.Empty;
            // FirstOrDefault gives null when the table has no catalog entry, so the table name
            // must be catalogued before TableType is read.
            var tableCatalog = db.GetTableCatalog(tableName).FirstOrDefault();
            if (tableCatalog.TableType == "01")
            {
                // DictionaryData turns the param string into the WhereClause list that filters the
                // direct read.
                List<WhereClause> whereClause = SoldeVex.SolreraES.Data.Element.DictionaryData.Instance.GetWhereClauseByString(param);
                IEnumerable<Dictionary<string, object>> _result = db.GetData(tableName, whereClause);
                foreach (Dictionary<string, object> row in _result)
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    foreach (var item in row)
                    {
                        // Each value becomes text through ToString, so a DBNull column ends up as
                        // an empty string in the result.
                        dic.Add(item.Key, item.Value.ToString());
                    }
                    result.Add(dic);
                }

                if (result.Count() > 0)
                {
                    var firstItem = result.FirstOrDefault();
                    if (firstItem.ContainsKey("EndDate"))
                    {
                        // These sorts compare text, not numbers, so in descending order "9" comes
                        // before "10".
                        result = result.OrderByDescending(x => x["EndDate"]).ToList();
                    }
                    if (firstItem.ContainsKey("Sequence"))
                    {
                        // When both columns exist, this sort runs last and becomes the main order.
                        // LINQ ordering is stable, so rows with equal Sequence keep the EndDate
                        // descending order from the earlier sort.
                        result = result.OrderByDescending(x => x["Sequence"]).ToList();
                    }
                }
            }
            else
            {
                // StoreTable names the stored data source that runs for catalog types other than
                // "01".
                string storeTable = tableCatalog.StoreTable;
                // param is wrapped as the single element of the parameter array that
                // LoadDataSource receives.
                object[] objparams = {
                    param
                };
                var _result = SoldeVex.SolreraES.Data.Core.StoreData.Instance.LoadDataSource(storeTable, objparams, Token, ref query);
                result = _result.ToList();
            }
            // The count is taken before paging, so the caller gets the full number of rows while
            // receiving only one page.
            TotalCount = result.Count();
            if (result.Count() > 0)
            {
                // Skip and Take never throw on ranges past the end. For example, start 20 and
                // limit 10 on 35 rows returns rows 21 to 30, while start 40 returns an empty list.
                result = result.Skip(start).Take(limit).ToList();
            }
            return result;
        }
        /// <summary>
        /// Returns the file name of the user's current photo record if there is one. Otherwise it
        /// returns the Photo value from SUSERPHOTO, or an empty string when neither exists.
        /// </summary>
        public string GetImage(string username)
        {
            string result = "";

            // The configuration section must exist and be a DataConfigSection. GetSection returns
            // null for a missing section, and the as-cast gives null for another type, so the next
            // line would then fail.
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);

            string errorMessage = string.Empty;

            DbParameter[] paramIn = new DbParameter[0];
            DbParameter[] paramOut = new DbParameter[0];

            // Links the employee master record to the user account by EmployeeID and to the file
            // catalog by FileID. It keeps only records whose StartDate to EndDate range covers
            // today's 'yyyymmdd' date. The user name is escaped and embedded as a quoted literal.
            string sql = @"DECLARE @Now AS VARCHAR(10)= dbo.fn_formatdatetime(GETDATE(), 'yyyymmdd');
                SELECT MD1.*, FileCat.FileName 
                FROM PHRPA0001 MD1 
                LEFT JOIN SUSERGENERALDATA GenData 
                ON GenData.EmployeeID = MD1.EmployeeID
                LEFT JOIN SFILECATALOG FileCat ON FileCat.Id = MD1.FileID
                WHERE GenData.UserName = '" + EscapeSqlLiteral(username) + "'\r\n                AND MD1.StartDate <= @Now\r\n                AND MD1.EndDate >= @Now";

            List<Dictionary<string, object>> listData = dbAccess.ExecuteToDictionary(paramIn, ref paramOut, sql, ref errorMessage);
            // A NULL FileName reads as an empty string through DBNull.ToString, so a record with
            // no linked file also falls through to the SUSERPHOTO lookup.
            if (listData.Any() && !string.IsNullOrEmpty(listData[0]["FileName"].ToString()))
                result = listData[0]["FileName"].ToString();
            else
            {
                List<WhereClause> where = new List<WhereClause>();

                where.Clear();
                where.Add(new WhereClause()
                {
                    FieldName = "UserName",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = username
                });

                // The fallback searches SUSERPHOTO by UserName and returns the Photo column of the
                // first match as text.
                Dictionary<string, object> dataPh = db.GetData("SUSERPHOTO", where).FirstOrDefault();
                if (dataPh != null && dataPh.Any())
                    result = dataPh["Photo"].ToString();
            }
            return result;
        }

        /// <summary>
        /// Reads the current time from the database server, not the web server clock. Style 120
        /// formats it as 'yyyy-mm-dd hh:mi:ss' in one row under the key Date. Database types other
        /// than SQL Server get an empty list.
        /// </summary>
        public List<Dictionary<string,object>> Getmytime ()
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];

            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                commandText = "SELECT CONVERT(VARCHAR, CURRENT_TIMESTAMP,120) AS [Date]";
                query.Append(commandText);
                result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);
            }
       
            return result;
        }
        /// <summary>
        /// Returns the CommunicationDescription of the employee's current communication entry whose
        /// type is set by the MAILCOMMUNICATION general parameter. It returns an empty string when
        /// the parameter or the entry is missing.
        /// </summary>
        public string GetMailUser (string EmployeeID)
        {
            string result = "";
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "Parameter",
                Operator = WhereClauseOperator.Equal,
                TargetValue = "MAILCOMMUNICATION"
            });
            // Value1 of the MAILCOMMUNICATION row holds the communication type code that the
            // second lookup filters on.
            Dictionary<string, object> mailParameter = db.GetData("PCMEPGENPARAM", whereClause).FirstOrDefault();
            if (mailParameter != null)
            {
                var mailType = mailParameter["Value1"].ToString();

                // The list is cleared so the Parameter condition from the first lookup does not
                // also filter the PHRPA0012 query.
                whereClause.Clear();
                whereClause.Add(new WhereClause()
                {
                    FieldName = "EmployeeID",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = EmployeeID
                });
                whereClause.Add(new WhereClause()
                {
                    FieldName = "CommunicationType",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = mailType
                });
                // The two date conditions keep the entry valid today; if several match, the first
                // row returned wins.
                whereClause.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.LesserThanOrEqual,
                    TargetValue = date
                });
                whereClause.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.GreaterThanOrEqual,
                    TargetValue = date
                });
                Dictionary<string, object> _result = db.GetData("PHRPA0012", whereClause).FirstOrDefault();
                if (_result != null)
                {
                    result = _result["CommunicationDescription"].ToString();
                }
            }
            return result;
        }
        /// <summary>
        /// Builds the user's photo as a "data:image/png;base64," string scaled to 50 by 60 pixels.
        /// The image is stretched to that size whatever its own aspect ratio.
        /// </summary>
        public string GetImageFromByteArray(string username)
        {
            string result = "";
            // GetImage turns the user name into a catalog file name, and GetDataFile then loads
            // that file's row.
            string FileName = Instance.GetImage(username);
            var listData = Instance.GetDataFile(FileName);
            if (listData != null)
            {
                Dictionary<string, object> data = listData.FirstOrDefault();
                byte[] bytearray = (byte[])data["FileData"];
                //'MemoryStream' is the class from which we can get type 'Image' object. 
                int width = 50;
                int height = 60;
                // Image.FromStream needs its stream open for as long as the image is used. The
                // stacked using blocks keep the stream alive until the scaled bytes are produced,
                // then dispose everything in reverse order.
                using (MemoryStream ms = new MemoryStream(bytearray))
                using (Image bitmapimage = Image.FromStream(ms))
                using (Bitmap bitmap = new Bitmap(width, height))
                using (Graphics graph = Graphics.FromImage(bitmap))
                {
                    // High-quality interpolation smooths the downscale when a large photo is drawn
                    // into the small bitmap.
                    graph.InterpolationMode = InterpolationMode.High;
                    graph.DrawImage(bitmapimage, 0, 0, width, height);

                    ImageConverter converter = new ImageConverter();
                    byte[] pngBytes = (byte[])converter.ConvertTo(bitmap, typeof(byte[]));
                    // The converted bytes are Base64-encoded and prefixed with the PNG data-URI
                    // header, so the string can be used directly as an image source.
                    result = "data:image/png;base64," + Convert.ToBase64String(pngBytes);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the user's photo scaled to 50 by 60 pixels as raw bytes. It falls back to a
        /// default profile file when the user has no photo file name.
        /// </summary>
        public byte[] GetImageArray(string username)
        {
            byte[] result = new byte[0];
            string FileName = string.Empty;
            string FileProfil = string.Empty;
            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "Parameter",
                Operator = WhereClauseOperator.Equal,
                TargetValue = "MBLFOTOPROFILE"
            });
            // The MBLFOTOPROFILE general parameter names the default file in Value1. When that
            // parameter row is missing, the literal file name below is used instead.
            Dictionary<string, object> _result = db.GetData("PCMEPGENPARAM", whereClause).FirstOrDefault();
            if (_result != null)
            {
                FileProfil = _result["Value1"].ToString();
            }
            else
            {
                FileProfil = "20643Profile.png";
            }
            FileName = GetImage(username);
            // An empty result from GetImage, meaning no file record and no SUSERPHOTO entry,
            // switches to the default profile file.
            if (FileName == null || FileName == "")
            {
                FileName = FileProfil;
            }
            IEnumerable<Dictionary<string, object>> listData = GetDataFile(FileName);
            // When no file row matches, the method returns the empty array created at the start.
            if (listData != null && listData.Count() > 0)
            {
                Dictionary<string, object> data = listData.FirstOrDefault();
                // A file row without stored bytes returns null instead of an empty array, so
                // callers must handle both null and a zero-length result.
                if (data["FileData"] == DBNull.Value)
                    return null;
                byte[] bytearray = (byte[])data["FileData"];
                //'MemoryStream' is the class from which we can get type 'Image' object. 
                int width = 50;
                int height = 60;
                // Uses the same scale-and-convert steps as GetImageFromByteArray, but returns the
                // converted bytes instead of a data-URI string.
                using (MemoryStream ms = new MemoryStream(bytearray))
                using (Image bitmapimage = Image.FromStream(ms))
                using (Bitmap bitmap = new Bitmap(width, height))
                using (Graphics graph = Graphics.FromImage(bitmap))
                {
                    graph.InterpolationMode = InterpolationMode.High;
                    graph.DrawImage(bitmapimage, 0, 0, width, height);

                    ImageConverter converter = new ImageConverter();
                    result = (byte[])converter.ConvertTo(bitmap, typeof(byte[]));
                }
            }
            return result;
        }

        /// <summary>
        /// Scales a named catalog file to 50 by 60 pixels and returns the converted bytes. Unlike
        /// GetImageArray, it has no default file to fall back on.
        /// </summary>
        public byte[] GetImageFromFileName(string FileName)
        {
            byte[] result = new byte[0];
            IEnumerable<Dictionary<string, object>> listData = Instance.GetDataFile(FileName);
            // The empty array set at the start is returned only when GetDataFile gives null.
            if (listData != null)
            {
                Dictionary<string, object> data = listData.FirstOrDefault();
                byte[] bytearray = (byte[])data["FileData"];
                //'MemoryStream' is the class from which we can get type 'Image' object. 
                int width = 50;
                int height = 60;
                using (MemoryStream ms = new MemoryStream(bytearray))
                using (Image bitmapimage = System.Drawing.Image.FromStream(ms))
                using (Bitmap bitmap = new Bitmap(width, height))
                using (Graphics graph = Graphics.FromImage(bitmap))
                {
                    graph.InterpolationMode = InterpolationMode.High;
                    graph.DrawImage(bitmapimage, 0, 0, width, height);

                    ImageConverter converter = new ImageConverter();
                    result = (byte[])converter.ConvertTo(bitmap, typeof(byte[]));
                }
            }
            return result;
        }

        /// <summary>
        /// fungsi ini akan mengembalikan menu mobile sesuai dengan MenuType
        /// </summary>
        /// <param name="langId"> language </param>
        /// <param name="menutype"> ESS or MSS </param>
        /// <param name="UserName"> username </param>
        /// <param name="OutputType"> Output </param>
        /// <returns></returns>
        public SolreraResult GetMobileMenu(string langId,string menutype, string UserName, string OutputType)
        {
            // DevelopmentMenu builds the menu for the language, menu type and user as one string.
            // That string is then handed to the chosen serializer.
            string res = SoldeVex.SolreraES.Business.Development.DevelopmentMenu.Instance.GetMobileMenu(langId, menutype, UserName);

            string hasil = "";
            // The match is case-sensitive. Any OutputType other than "JSON" or "XML" leaves data
            // as an empty string while success is still reported as true.
            switch(OutputType)
            {
                case "JSON":
                    hasil = SoldeVex.SolreraES.Common.JSONHelper.objectToJson(res);
                    break;
                case "XML":
                    hasil = SoldeVex.SolreraES.Common.XMLHelper.Serialize(res).data.ToString();
                    break;
            }
            return new SolreraResult()
            {
                success = true,
                data = hasil
            };
        }
        /// <summary>
        /// Puts the active SMENUMOBILE rows (Active = "1") into data in the order GetData returns
        /// them, without setting success. GetmenuMobile returns the same rows as a list sorted by
        /// Sequence.
        /// </summary>
        public SoldeVex.SolreraES.Core.Application.Message.SolreraResult Getmenu()
        {
            SoldeVex.SolreraES.Core.Application.Message.SolreraResult result = new SoldeVex.SolreraES.Core.Application.Message.SolreraResult();
            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "Active",
                Operator = WhereClauseOperator.Equal,
                TargetValue = "1"
               
            });
            var menu = db.GetData("SMENUMOBILE", whereClause);
            result.data = menu;
            return result;
        }

        /// <summary>
        /// Returns the Sequence of a running-task row for the request id, matched against the RegID
        /// column, or an empty string when there is none.
        /// </summary>
        public string GetRunTask (string ReqID)
        {
            string result = "";
            List<WhereClause> where = new List<WhereClause>();
            where.Clear();
            where.Add(new WhereClause()
            {
                FieldName = "RegID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = ReqID
            });

            // LastOrDefault takes the last row in the order GetData returns them, so the result
            // depends on that order rather than on the highest Sequence value.
            Dictionary<string, object> _result = db.GetData("PCMWFRUNTASK", where).LastOrDefault();
            if (_result != null)
            {
                result = _result["Sequence"].ToString();
            }
            return result;
        }
        /// <summary>
        /// Maps a business process id to its BizFlowID from the last matching PCMWFDEFBIZPROC row.
        /// It returns an empty string when nothing matches.
        /// </summary>
        public string GetBizFlowID(string WFName)
        {
            string result = "";
            List<WhereClause> where = new List<WhereClause>();
            where.Clear();
            where.Add(new WhereClause()
            {
                FieldName = "BizProcessID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = WFName
            });

            Dictionary<string, object> _result = db.GetData("PCMWFDEFBIZPROC", where).LastOrDefault();
            if (_result != null)
            {
                result = _result["BizFlowID"].ToString();
            }

            return result;
        }
        /// <summary>
        /// Finds the employee's payroll group on the Sdate passed in, then returns that group's
        /// PayrollControlStatus. A miss at either step gives an empty string.
        /// </summary>
        public string GetPYControl(string EmpID,string Sdate)
        {
            string PayrollGroup = "";
            string PayrollControlStatus = "";
            List<WhereClause> where = new List<WhereClause>();
            where.Clear();
            where.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = EmpID
            });
            where.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LesserThanOrEqual,
                TargetValue = Sdate
            });
            where.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterThanOrEqual,
                TargetValue = Sdate
            });
            // Sdate is compared with StartDate and EndDate exactly as given, so it must use the
            // same text format as those columns.
            Dictionary<string, object> _result = db.GetData("PHRPA0002", where).LastOrDefault();
            if (_result != null)
            {
                PayrollGroup = _result["PayrollGroup"].ToString();
                where.Clear();
                where.Add(new WhereClause()
                {
                    FieldName = "PayrollGroup",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = PayrollGroup
                });

                // The where list was cleared above, so this lookup filters on PayrollGroup alone.
                Dictionary<string, object> result = db.GetData("PHRPYPGCTRL", where).LastOrDefault();
                if (result !=null)
                {
                    PayrollControlStatus = result["PayrollControlStatus"].ToString();
                }

            }

            return PayrollControlStatus;
        }
        /// <summary>
        /// Returns the Message text for a message id in the "EN" language only, or an empty string
        /// when the catalog has no such entry.
        /// </summary>
        public string GetMessage(string MessageID)
        {
            string result = "";
            List<WhereClause> where = new List<WhereClause>();
            where.Clear();
            where.Add(new WhereClause()
            {
                FieldName = "MessageId",
                Operator = WhereClauseOperator.Equal,
                TargetValue = MessageID
            });
            where.Add(new WhereClause()
            {
                FieldName = "LangId",
                Operator = WhereClauseOperator.Equal,
                TargetValue = "EN"
            });

            Dictionary<string, object> _result = db.GetData("SMESSAGECATALOG", where).FirstOrDefault();
            if (_result != null)
            {
                result = _result["Message"].ToString();
            }
            return result;
        }

        /// <summary>
        /// Builds a text from the employee's current birth date followed by Kode, or returns an
        /// empty string when no current master record exists.
        /// </summary>
        public string GetPaySlipPassword (string EmpID,string Kode)
        {
            string result = "";
            string Dob = "";
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<WhereClause> where = new List<WhereClause>();
            where.Clear();
            where.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = EmpID
            });
            where.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LesserThanOrEqual,
                TargetValue = date
            });
            where.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterThanOrEqual,
                TargetValue = date
            });
            Dictionary<string, object> _result = db.GetData("PHRPA0001", where).FirstOrDefault();
            if (_result != null)
            {
                Dob = _result["BirthDate"].ToString();
                // Takes two characters from index 6 and then two from index 4. For a stored value
                // "19900315" this gives "15" + "03", so Kode "X" yields "1503X". A BirthDate
                // shorter than 8 characters makes Substring throw ArgumentOutOfRangeException.
                result = Dob.Substring(6,2) + Dob.Substring(4,2)+Kode;
                
               
            } 

            return result;
        }


        /// <summary>
        /// Returns the attachments recorded for one workflow request and step, leaving out rows
        /// whose IsPrivate is not "0".
        /// </summary>
        public List<Dictionary<string, object>> GetHistoryAttachment (string regid,string seq)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();

            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "RegID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = regid
            });
            whereClause.Add(new WhereClause()
            {
                FieldName = "Sequence",
                Operator = WhereClauseOperator.Equal,
                TargetValue = seq
            });
            whereClause.Add(new WhereClause()
            {
                FieldName = "IsPrivate",
                Operator = WhereClauseOperator.Equal,
                TargetValue = "0"
            });
            // All three conditions must match. regid and seq are compared as the text passed in.
            IEnumerable<Dictionary<string, object>> _result = db.GetData("PCMWFRUNATTACHMENT", whereClause);

            result = _result.ToList();

            return result;
        }
        /// <summary>
        /// Returns the active mobile menu rows as a list sorted ascending by Sequence.
        /// </summary>
        public List<Dictionary<string,object>> GetmenuMobile()
        {
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "Active",
                Operator = WhereClauseOperator.Equal,
                TargetValue = "1"
            });
            IEnumerable<Dictionary<string, object>> _result = db.GetData("SMENUMOBILE", whereClause);

            // OrderBy compares the Sequence values with their own default comparison, which is
            // numeric for number columns and text order for string columns.
            return _result.OrderBy(r => r["Sequence"]).ToList();
        }

        /// <summary>
        /// Lists the absence types an employee may pick today. The list joins three sets: types
        /// that draw on no quota, quota types for which the employee has a deduction period
        /// covering today, and types named in the ESSABSTYP general parameter.
        /// </summary>
        public List<Dictionary<string,object>> GetAbsenType(string employeeId)
        {
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();

            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];

            // Databases other than SQL Server get an empty list.
            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // UNION removes rows that appear in more than one set. In the second set, the
                // WHERE on quotadeduction = 'Y' drops the unmatched rows that the RIGHT JOIN adds,
                // so only types whose quota type the employee holds today remain. The employee id
                // is escaped; the date comes from DateConverter.
                commandText =
                    @" SELECT  tabsence.AbsenceType ,
        tabsence.AbsenceTypeDesc ,
        tquota.AbsenceQuotaType ,
        tabsence.QuotaDeduction
FROM    dbo.PHRTMABSTYP AS tabsence
        LEFT JOIN dbo.PHRTMQUOTYP AS tquota ON tquota.AbsenceQuotaType = tabsence.AbsenceQuotaType
WHERE   tabsence.QuotaDeduction = 'N'
UNION
SELECT  tabsence.AbsenceType ,
        tabsence.AbsenceTypeDesc ,
        tquota.AbsenceQuotaType ,
        tabsence.QuotaDeduction
FROM    dbo.PHRTMABSTYP AS tabsence
        LEFT JOIN dbo.PHRTMQUOTYP AS tquota ON tquota.AbsenceQuotaType = tabsence.AbsenceQuotaType
        RIGHT JOIN dbo.PHRPA0017 AS md17 ON md17.AbsenceQuotaType = tabsence.AbsenceQuotaType
AND md17.EmployeeID = '" + EscapeSqlLiteral(employeeId) + @"'
AND md17.StartDeduction <= '" + date + @"'
AND md17.EndDeduction >= '" + date + @"'
WHERE   tabsence.quotadeduction = 'Y'
UNION
SELECT  AbsenceType ,
        AbsenceTypeDesc ,
        AbsenceQuotaType ,
        QuotaDeduction
FROM    dbo.PHRTMABSTYP
WHERE   AbsenceType IN ( SELECT Value1 FROM dbo.PCMEPGENPARAM WHERE  Parameter = 'ESSABSTYP' ) ";

                query.Append(commandText);

                result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);
            }

            return result;
        }
        /// <summary>
        /// Returns the absence types whose own StartDate to EndDate range covers today, for any
        /// employee.
        /// </summary>
        public List<Dictionary<string, object>> GetAbsenTypeByInbox()
        {
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LesserThanOrEqual,
                TargetValue = date
            });
            whereClause.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterThanOrEqual,
                TargetValue = date
            });
            IEnumerable<Dictionary<string, object>> _result = db.GetData("PHRTMABSTYP", whereClause);

            var result = _result.ToList();

            return result;
        }
        /// <summary>
        /// Returns the office rows valid today, read from PCMEPEMPOFF with the same date-range
        /// filter.
        /// </summary>
        public List<Dictionary<string,object>> getOfficeList()
        {
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LesserThanOrEqual,
                TargetValue = date
            });
            whereClause.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterThanOrEqual,
                TargetValue = date
            });
            IEnumerable<Dictionary<string, object>> _result = db.GetData("PCMEPEMPOFF", whereClause);

            var result = _result.ToList();

            return result;
        }

        /// <summary>
        /// Returns the attendance types whose StartDate to EndDate range covers today.
        /// </summary>
        public List<Dictionary<string,object>> getAttendanceType()
        {
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LesserThanOrEqual,
                TargetValue = date
            });
            whereClause.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterThanOrEqual,
                TargetValue = date
            });
            IEnumerable<Dictionary<string, object>> _result = db.GetData("PHRTMATTTYP", whereClause);

            var result = _result.ToList();

            return result;
        }
        /// <summary>
        /// Returns the day types whose StartDate to EndDate range covers today.
        /// </summary>
        public List<Dictionary<string,object>> getDayType()
        {
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LesserThanOrEqual,
                TargetValue = date
            });
            whereClause.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterThanOrEqual,
                TargetValue = date
            });
            IEnumerable<Dictionary<string, object>> _result = db.GetData("PHRTMDAYTYP", whereClause);

            var result = _result.ToList();

            return result;
        }

        /// <summary>
        /// Returns the employee's work schedule assignment covering Date, with the schedule
        /// calendar's day type and its start and end times for that day.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetWorkingDay(string EmpId, string Date)
        {
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();

            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];

            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // The employee id goes into VARCHAR(8), so SQL Server cuts longer ids to their
                // first 8 characters. Date is passed through dbo.fn_formatdatetime to 'yyyymmdd'
                // before it is compared with the schedule and calendar dates. The LEFT joins keep
                // the assignment row even when the calendar has no entry for that day.
                commandText = "DECLARE @EmpId VARCHAR(8)= '" + EscapeSqlLiteral(EmpId) + "'" +
"DECLARE @Dt VARCHAR(10) = '" + EscapeSqlLiteral(Date) + "'" +
"DECLARE @Date VARCHAR(8) = (SELECT    dbo.fn_formatdatetime(@Dt, 'yyyymmdd')                          )  SELECT md025.WorkScheduleType , \r\n         md025.StartDate , \r\n         md025.EndDate , \r\n         CAL.DayType , \r\n         TYP.DayTypeDescription, \r\n         TYP.StartTime, \r\n         TYP.EndTime \r\n FROM    dbo.PHRPA0025 md025 WITH(NOLOCK)\r\n         LEFT OUTER JOIN PHRTMWSCAL CAL WITH(NOLOCK ) ON CAL.WorkScheduleType = md025.WorkScheduleType                                                             \r\n AND CAL.DateSpecified = @Date\r\n         LEFT OUTER JOIN PHRTMDAYTYP TYP WITH(NOLOCK ) ON TYP.DayType = CAL.DayType  WHERE md025.EmployeeID = @EmpId         \r\n AND md025.StartDate <= @Date         AND md025.EndDate >= @Date \r\n";
            }
            query.Append(commandText);

            result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);

            return result;
        }
        /// <summary>
        /// Description : Get cuti from to date.
        /// </summary>
        /// <param name="employeeId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="absenceType"></param>
        /// <returns></returns>
        public IEnumerable<Dictionary<string, object>> GetDurationAndRemainingByDateFromTo(string employeeId, DateTime startDate, DateTime endDate, string absenceType)
        {
            // Returns one row describing how much of the absence quota a leave from startDate to
            // endDate would use, or whatever the WFLeaveBlockDetail procedure returns when the
            // absence type deducts from a quota.
            var result = new List<Dictionary<string, object>>();
            // Both dates are turned into 8-character database date text and embedded directly;
            // they come from DateConverter, not from callers.
            string sDate = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(startDate);
            string eDate = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(endDate);
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();

            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];

            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // Absence type "2004" gets a script that counts every calendar row of the
                // employee's schedule in the range. All other types get a script that also
                // requires the day type's Flag to be 'WORK'. Apart from that condition, the two
                // scripts are the same.
                if (absenceType == "2004")
                {
                    // The script reads QuotaDeduction and the visibility flags from PHRTMABSTYP.
                    // When QuotaDeduction is 'Y', it hands the whole calculation to
                    // WFLeaveBlockDetail. Otherwise it works out the days taken itself. Type
                    // "3300" counts calendar days inclusively, so a start and end two days apart
                    // give 3.
                    commandText = "DECLARE @EmpId VARCHAR(8)= '" + EscapeSqlLiteral(employeeId) + "' " +
"DECLARE @SDate VARCHAR(8) = '" + sDate + "' " +
"DECLARE @EDate VARCHAR(8) = '" + eDate + "' " +
"DECLARE @absenceType VARCHAR(8) = '" + EscapeSqlLiteral(absenceType) + "' " +
"DECLARE @regId VARCHAR(8) = 0  " +
"DECLARE @langid VARCHAR(8) = 'EN'  " +
"DECLARE @leaveBlockList VARCHAR(8) = ''  " +
"DECLARE @OriginalQuotaVisible VARCHAR(20) = ''  " +
"DECLARE @RemainQuotaVisible VARCHAR(20) = ''   " +
"DECLARE @QuotaDeduction VARCHAR(2)  " +
"SET @QuotaDeduction = (SELECT  QuotaDeduction                         FROM    PHRTMABSTYP                         WHERE   AbsenceType = @absenceType                        )  " +
"SET @OriginalQuotaVisible = (SELECT OriginalQuotaVisible FROM dbo.PHRTMABSTYP WHERE AbsenceType = @absenceType )" +
"SET @RemainQuotaVisible = (SELECT RemainQuotaVisible FROM dbo.PHRTMABSTYP WHERE AbsenceType = @absenceType )  " +
"IF(@QuotaDeduction = 'Y')" +
"BEGIN          EXEC dbo.WFLeaveBlockDetail @EmpId, @SDate, @EDate, @absenceType,              @regId, @langid, @leaveBlockList      END  " +
"ELSE      BEGIN          DECLARE @quota_taken AS INT = 0          DECLARE @quota_type AS VARCHAR(8)          DECLARE @ws_type AS VARCHAR(20) = ''          DECLARE @main_leave_quota AS VARCHAR(20) = ''          DECLARE @main_remaining_quota AS VARCHAR(20) = '0'          DECLARE @main_quota_type AS VARCHAR(20) = ''          DECLARE @main_quota_lb_cont AS VARCHAR(20) = ''          DECLARE @main_total_remaining_quota INT          DECLARE @main_quota_taken INT          DECLARE @quota_int AS INT = 0          SET @main_leave_quota = (SELECT    LeaveQuota                                   FROM      dbo.PHRTMABSTYP                                    WHERE     AbsenceType = @absenceType                                  )          IF(@main_leave_quota <> ''               AND @main_leave_quota IS NOT NULL             )              BEGIN                  SET @quota_int = CONVERT(INT, @main_leave_quota)              END          SELECT  @ws_type = md25.WorkScheduleType          FROM dbo.PHRPA0025 md25          WHERE md25.EmployeeID = @empId                  AND md25.StartDate <= @SDate                  AND md25.EndDate >= @SDate          IF(@ws_type != '')              BEGIN                  SET @main_total_remaining_quota = 0                  SET @main_quota_taken = 0                  IF(@absenceType = '3300')                      BEGIN                          SET @quota_taken = (SELECT DATEDIFF(day, @SDate,                                                              @EDate)                                             ) +1                      END                  ELSE                      BEGIN                          SELECT  @quota_taken = COUNT(EmployeeID)                          FROM dbo.PHRPA0025 md25,                               dbo.PHRTMWSCAL c                          WHERE md25.EmployeeID = @empId                                  AND md25.StartDate <= @SDate                                  AND md25.EndDate >= @SDate                                  AND c.WorkScheduleType = md25.WorkScheduleType                                  AND c.DateSpecified >= @SDate                                  AND c.DateSpecified <= @EDate                      END              END          IF(@quota_int <> 0)              BEGIN                 SET @main_total_remaining_quota = @quota_int - @quota_taken                  SET @main_quota_taken = @quota_taken              END          SELECT  @quota_taken TotalAbsenceTaken,                 @OriginalQuotaVisible OriginalQuotaVisible,                 @RemainQuotaVisible RemainQuotaVisible,                  @quota_int OriginalQuota ,                  @quota_int RemainQuota,                  '' AbsenceQuotaType ,                  '' QuotaStartDate ,                  '' QuotaEndDate ,                  '' QuotaStDate ,                  '' QuotaEnDate ,                  '' QuotaSeq ,                  @main_total_remaining_quota TotalRemainingQuota,                  @main_quota_taken QuotaTaken,                  '' WarningType ,                  '' WarningText      END ";
                }
                else
                {
                    // The days counted are set against LeaveQuota when LeaveQuota is non-zero. For
                    // example, LeaveQuota "12" with 3 working days gives TotalRemainingQuota 9 and
                    // QuotaTaken 3. OriginalQuota and RemainQuota both report the raw quota. With
                    // no schedule found and a zero quota, TotalRemainingQuota stays NULL.
                    commandText = "DECLARE @EmpId VARCHAR(8)= '" + EscapeSqlLiteral(employeeId) + "' " +
"DECLARE @SDate VARCHAR(8) = '" + sDate + "' " +
"DECLARE @EDate VARCHAR(8) = '" + eDate + "' " +
"DECLARE @absenceType VARCHAR(8) = '" + EscapeSqlLiteral(absenceType) + "' " +
"DECLARE @regId VARCHAR(8) = 0  " +
"DECLARE @langid VARCHAR(8) = 'EN'  " +
"DECLARE @leaveBlockList VARCHAR(8) = ''  " +
"DECLARE @OriginalQuotaVisible VARCHAR(20) = ''  " +
"DECLARE @RemainQuotaVisible VARCHAR(20) = ''   " +
"DECLARE @QuotaDeduction VARCHAR(2)  " +
"SET @QuotaDeduction = (SELECT QuotaDeduction FROM PHRTMABSTYP WHERE AbsenceType = @absenceType)  " +
"SET @OriginalQuotaVisible = (SELECT OriginalQuotaVisible FROM dbo.PHRTMABSTYP WHERE AbsenceType = @absenceType )  " +
"SET @RemainQuotaVisible = (SELECT RemainQuotaVisible FROM dbo.PHRTMABSTYP WHERE AbsenceType = @absenceType )  " +
"IF(@QuotaDeduction = 'Y') " +
"BEGIN EXEC dbo.WFLeaveBlockDetail @EmpId, @SDate, @EDate, @absenceType, @regId, @langid, @leaveBlockList END " +
"ELSE BEGIN " +
"DECLARE @quota_taken AS INT = 0 " +
"DECLARE @quota_type AS VARCHAR(8) " +
"DECLARE @ws_type AS VARCHAR(20) = '' " +
"DECLARE @main_leave_quota AS VARCHAR(20) = '' " +
"DECLARE @main_remaining_quota AS VARCHAR(20) = '0' " +
"DECLARE @main_quota_type AS VARCHAR(20) = '' " +
"DECLARE @main_quota_lb_cont AS VARCHAR(20) = '' " +
"DECLARE @main_total_remaining_quota INT " +
"DECLARE @main_quota_taken INT " +
"DECLARE @quota_int AS INT = 0 " +
"SET @main_leave_quota = (SELECT LeaveQuota FROM dbo.PHRTMABSTYP WHERE AbsenceType = @absenceType) " +
"IF(@main_leave_quota <> '' AND @main_leave_quota IS NOT NULL) BEGIN SET @quota_int = CONVERT(INT, @main_leave_quota) END " +
"SELECT @ws_type = md25.WorkScheduleType FROM dbo.PHRPA0025 md25 WHERE md25.EmployeeID = @empId AND md25.StartDate <= @SDate AND md25.EndDate >= @SDate " +
"IF(@ws_type != '') BEGIN " +
"SET @main_total_remaining_quota = 0 " +
"SET @main_quota_taken = 0 " +
"IF(@absenceType = '3300') BEGIN SET @quota_taken = (SELECT DATEDIFF(day, @SDate, @EDate)) + 1 END " +
"ELSE BEGIN " +
"SELECT @quota_taken = COUNT(EmployeeID) FROM dbo.PHRPA0025 md25, dbo.PHRTMWSCAL c " +
"WHERE md25.EmployeeID = @empId AND md25.StartDate <= @SDate AND md25.EndDate >= @SDate " +
"AND c.WorkScheduleType = md25.WorkScheduleType AND c.DateSpecified >= @SDate AND c.DateSpecified <= @EDate " +
"AND (SELECT TOP(1) Flag FROM dbo.PHRTMDAYTYP dt WHERE dt.DayType = c.DayType) = 'WORK' " +
"END END " +
"IF(@quota_int <> 0) BEGIN SET @main_total_remaining_quota = @quota_int - @quota_taken SET @main_quota_taken = @quota_taken END " +
"SELECT @quota_taken TotalAbsenceTaken, @OriginalQuotaVisible OriginalQuotaVisible, @RemainQuotaVisible RemainQuotaVisible, @quota_int OriginalQuota, @quota_int RemainQuota, '' AbsenceQuotaType, '' QuotaStartDate, '' QuotaEndDate, '' QuotaStDate, '' QuotaEnDate, '' QuotaSeq, @main_total_remaining_quota TotalRemainingQuota, @main_quota_taken QuotaTaken, '' WarningType, '' WarningText END ";
                }
                query.Append(commandText);

                // Databases other than SQL Server skip the query and get an empty list.
                result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);
            }

            return result;
        }
        /// <summary>
        /// Maps the absence type to its quota type through PHRTMABSTYP. It then returns the
        /// employee's PHRPA0017 quota rows of that type valid today, with OriginalQuota and
        /// RemainQuota.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> getQutaFromToByAbsenceType(string absenceType,string EmpID)
        {
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();

            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];

            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // Both inputs are escaped and held in VARCHAR(18) variables. @Now is today's
                // 'yyyymmdd' date on the server.
                commandText =
                    @" DECLARE @AbsenType VARCHAR(18)= '" + EscapeSqlLiteral(absenceType) + "' DECLARE @EmpID VARCHAR(18) = '" + EscapeSqlLiteral(EmpID) + "'" +
"DECLARE @Now VARCHAR(8) = dbo.fn_formatdatetime(GETDATE(), 'yyyymmdd')  DECLARE @AbsenceQuotaType VARCHAR(18)  SET @AbsenceQuotaType = (SELECT    ABSTYP.AbsenceQuotaType                           FROM      dbo.PHRTMABSTYP ABSTYP                            WHERE AbsenceType = @AbsenType                          )  SELECT pa17.EmployeeID ,          pa17.OriginalQuota ,          pa17.RemainQuota  FROM    dbo.PHRPA0017 pa17 WITH(NOLOCK)"
 + " WHERE pa17.EmployeeID = @EmpID          AND pa17.AbsenceQuotaType = @AbsenceQuotaType          AND pa17.StartDate <= @Now          AND pa17.EndDate >= @Now";

                query.Append(commandText);

                result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Runs the GETTIMESHEETMOBILE procedure for the period and employee and returns its rows.
        /// Databases other than SQL Server get an empty list.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetTimesheet(string EmpID, string period)
        {
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();

            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];

            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                commandText =
                    @"EXEC dbo.GETTIMESHEETMOBILE @Period = '" + EscapeSqlLiteral(period) + "',@EmployeeID = '" + EscapeSqlLiteral(EmpID) + "'";
                query.Append(commandText);

                result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Takes a user name, despite the parameter's name, and returns at most one profile row for
        /// that user's employee. The row holds the name, grade, area, office, join date, company,
        /// position and the current communication entry of the configured mail type.
        /// </summary>
        public List<Dictionary<string, object>> GetEmployeeData(string EmpID)
        {
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];
            var codeEmail = "";

            List<WhereClause> whereClause = new List<WhereClause>();
            whereClause.Clear();
            whereClause.Add(new WhereClause()
            {
                FieldName = "Parameter",
                Operator = WhereClauseOperator.Equal,
                TargetValue = "MAILCOMMUNICATION"
            });
            // The MAILCOMMUNICATION parameter chooses which communication type fills the Email
            // column. Without it, "0004" is used.
            Dictionary<string, object> _result = db.GetData("PCMEPGENPARAM", whereClause).FirstOrDefault();
            if (_result != null)
            {
                codeEmail = _result["Value1"].ToString();
            }
            else
            {
                codeEmail = "0004";
            }

            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // The script first resolves the user name to an EmployeeID through
                // SUSERGENERALDATA. All joins are LEFT, so a missing part gives NULL in its column
                // instead of dropping the row. The hiring record from PHRPA0015 is joined without
                // a date filter. TOP (1) keeps the first match.
                commandText = @"DECLARE @UserID VARCHAR(50)= '" + EscapeSqlLiteral(EmpID) + @"';
                    DECLARE @CodeMail VARCHAR(50)= '"+ EscapeSqlLiteral(codeEmail) +@"';
                    DECLARE @Now AS VARCHAR(10)= dbo.fn_formatdatetime(GETDATE(), 'yyyymmdd');
                    DECLARE @EmployeeID AS VARCHAR(18);
                    SET @EmployeeID =
                    (
                        SELECT Us.EmployeeID
                        FROM dbo.SUSERGENERALDATA Us WITH(NOLOCK)
                        WHERE Us.UserName = @UserID
                    );
                    SELECT TOP (1) Md1.EmployeeID, 
                                   Md1.FullName, 
                                   Typ.PayrollGradeDescription AS Grade, 
                                   Area.EmployeeAreaDescription AS Area, 
                                   Office.EmployeeOfficeDesc AS Point, 
                                   dbo.fn_formatdatetime_indonesia(md15.HiringDate, 'dd-mm-yyyy') AS JoinDate, 
                                   Com.CompanyDescription AS CompanyID, 
                                   Om1.ObjectDescription AS Position, 
                                   md12.CommunicationDescription AS Email
                    FROM dbo.PHRPA0001 Md1 WITH(NOLOCK)
                         LEFT OUTER JOIN dbo.PHRPA0002 md2 WITH(NOLOCK) ON Md1.EmployeeID = md2.EmployeeID
                                                                           AND md2.StartDate <= @Now
                                                                           AND md2.EndDate >= @Now
                         LEFT OUTER JOIN dbo.PHRPA0015 md15 WITH(NOLOCK) ON Md1.EmployeeID = md15.EmployeeID
	                     LEFT OUTER JOIN dbo.PHRPA0003 md3 WITH(NOLOCK) ON Md1.EmployeeID = md3.EmployeeID
                                                                           AND md3.StartDate <= @Now
                                                                           AND md3.EndDate >= @Now
                         LEFT OUTER JOIN PHRPYPGRAD Typ WITH(NOLOCK) ON md3.PayrollGrade = Typ.PayrollGrade
                         LEFT OUTER JOIN dbo.PCMEPEMPAREA Area WITH(NOLOCK) ON md2.EmployeeArea = Area.EmployeeArea
                         LEFT OUTER JOIN dbo.PCMEPEMPOFF Office WITH(NOLOCK) ON md2.EmployeeOffice = Office.EmployeeOffice
                         LEFT OUTER JOIN dbo.PCMEPCOMPID Com WITH(NOLOCK) ON md2.CompanyID = Com.CompanyID
                         LEFT OUTER JOIN dbo.PHROM0001 Om1 WITH(NOLOCK) ON md2.Position = Om1.ObjectID
                                                                           AND Om1.ObjectClass = 'P'
                                                                           AND Om1.StartDate <= @Now
                                                                           AND Om1.EndDate >= @Now
                         LEFT OUTER JOIN dbo.PHRPA0012 md12 WITH(NOLOCK) ON md12.EmployeeID = Md1.EmployeeID
                                                                            AND md12.StartDate <= @Now
                                                                            AND md12.EndDate >= @Now
                                                                            AND md12.CommunicationType = @CodeMail
                    WHERE Md1.EmployeeID = @EmployeeID
                          AND Md1.StartDate <= @Now
                          AND Md1.EndDate >= @Now;";
            }
            query.Append(commandText);

            result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);

            return result;
        }

        /// <summary>
        /// Returns the non-private comments of a workflow request. Each comment carries its task
        /// id, task name and an "approver id - full name" label.
        /// </summary>
        public List<Dictionary<string, object>> GetHistoryComment(string ReqID)
        {
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];
            
            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // DISTINCT removes duplicate rows produced by the joins. Under SQL Server's
                // default null-concatenation setting, ExecuteBy becomes NULL when the approver has
                // no master record valid today.
                commandText =
             @"DECLARE @regid VARCHAR(8) = '" + EscapeSqlLiteral(ReqID) + @"' DECLARE @now VARCHAR(8) = '" + date + @"'
SELECT DISTINCT rComment.* ,
        rTask.TaskID ,
        dTask.TaskName ,
		(rComment.EmployeeIDApprover + ' - '
         + (SELECT TOP(1)
                        pers.FullName
            FROM      PHRPA0001 AS pers
            WHERE     pers.EmployeeID = rComment.EmployeeIDApprover
                        AND pers.StartDate <= @now
                        AND pers.EndDate >= @now) ) AS ExecuteBy
FROM PCMWFRUNCOMMENT AS rComment WITH(NOLOCK)
        JOIN PCMWFRUNTASK AS rTask WITH(NOLOCK) ON rTask.RegID = rComment.RegID
                                                      AND rTask.Sequence = rComment.Sequence
        JOIN PCMWFDEFTASK AS dTask ON dTask.TaskID = rTask.TaskIDRun
                                      AND dTask.BizFlowID = rTask.BizFlowIDRun
WHERE rComment.RegID = @regid
        AND rComment.MessageIsPrivate = '0'";
            }

            query.Append(commandText);

            result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);

            return result;
        }

        /// <summary>
        /// Runs the PRPTPYPAYSLIP procedure for one employee, pay period, run and pay type, and
        /// returns its rows.
        /// </summary>
        public List<Dictionary<string, object>> GetPayslipData(string PayPeriod, string Empid, string Running, string PayType)
        {
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];
            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // The inputs are escaped and stored in fixed-size variables, so longer values are
                // cut to 18, 8, 4 and 8 characters before the procedure sees them.
                commandText =
             @"DECLARE @EmpID VARCHAR(18) = '"+ EscapeSqlLiteral(Empid) + "' DECLARE @PayPeriod VARCHAR(8) = '"+ EscapeSqlLiteral(PayPeriod) +
"' DECLARE @Running VARCHAR(4) = '"+ EscapeSqlLiteral(Running) +"' DECLARE @PayType VARCHAR(8) = '"+ EscapeSqlLiteral(PayType) +"' EXEC[dbo].[PRPTPYPAYSLIP] @PayPeriod = @PayPeriod, @EmpID = @EmpID, @Running = @Running, @PayType = @PayType";
            }

            query.Append(commandText);

            result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);

            return result;
        }

        /// <summary>
        /// Returns the single office nearest to a point, with its distance in kilometres as
        /// JarakKM.
        /// </summary>
        public List<Dictionary<string, object>> GetDistance(double Lat, double Long)
        {
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];

            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // Invariant culture always writes the coordinates with a '.' decimal separator, so
                // SQL Server can parse them under any server culture. The spherical law of cosines
                // uses an earth radius of 6371 km. It treats LintangSelatan as the office latitude
                // and LintangUtara as its longitude. Offices with a NULL distance are left out,
                // and TOP(1) after the ascending sort keeps the closest.
                commandText = " DECLARE @locStarLat FLOAT = "+Lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + " "+"  DECLARE @locStartLong FLOAT = "+Long.ToString(System.Globalization.CultureInfo.InvariantCulture)+" "+"   "+ 
" DECLARE @MetersPerMile FLOAT = 1000 "+

" SELECT TOP( 1 ) "+
"		* "+
" FROM(SELECT    EmployeeOffice,"+
"                    EmployeeOfficeDesc,"+
 "                   LintangSelatan,"+
"                    LintangUtara,"+
 "                   ( SELECT(6371 * ACOS(COS(RADIANS(@locStarLat))"+
"                                       * COS(RADIANS(LintangSelatan))"+
"                                       * COS(RADIANS(LintangUtara)"+
"                                             - RADIANS(@locStartLong))"+
"                                      + SIN(RADIANS(@locStarLat))"+
"                                       * SIN(RADIANS(LintangSelatan))))"+
"                     ) AS JarakKM"+
"           FROM dbo.PCMEPEMPOFF"+
"         ) AS tbl"+
" WHERE tbl.JarakKM IS NOT NULL "+
" ORDER BY tbl.JarakKM ASC ";
                
                query.Append(commandText);

                result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);
            }

            return result;
        }

        /// <summary>
        /// fungsi ini akan mengambil data combobox 
        /// </summary>
        /// <param name="bizProcId"></param>
        /// <param name="taskId"></param>
        /// <param name="tableRef"></param>
        /// <param name="langId"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> GetDefBizDataByTaskId(string bizProcId, string taskId, string tableRef, string langId = "en")
        {
            // Returns the field definitions of one task's table. Each field carries its read-only,
            // required and mobile-visibility flags, its data type and its help texts. Any field
            // backed by a lookup table gets its options in FixedValue through ProcessComboBox.
            var result = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();
            string errorMessage = string.Empty;
            StringBuilder query = new StringBuilder();
            //Create Connection
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess access = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);
            string commandText = string.Empty;
            string date = SoldeVex.SolreraES.Core.Util.DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            //Create Paramater
            DbParameter[] _dbParameterIn = new DbParameter[0];
            DbParameter[] _dbParameterOut = new DbParameter[0];

            if (config.DatabaseType == DatabaseType.SQLServer)
            {
                // tableRef is checked against both the table body and the field definitions. The
                // LangId condition also allows fields that have no header text at all. The
                // HeaderSequence field is left out, and rows are sorted by the field's SeqNum.
                commandText =
                @"
                    SELECT DISTINCT 
                           tBody.Title,
                           dbd.BizProcessID, 
                           dbd.TableReference, 
                           dbd.FieldID, 
                           dbd.IsReadOnly, 
                           dbd.IsRequired, 
                           dbd.IsMobileView IsVisible, 
                           sdtf.FormatRef, 
                           sdtf.DataType, 
                           sdtf.SeqNum,
                           sdtf.FixedValue,
                           sdtf.DefaultValue,
                           sdtf.TableRef TableRef,
                           sdfr.FieldName, 
                           sdfr.HelpDescription, 
                           sdfrt.HeaderTitle
                    FROM dbo.PCMWFDEFBIZDATA AS dbd
                         LEFT JOIN dbo.SDATATABLEFIELD AS sdtf ON sdtf.FieldName = dbd.FieldID AND sdtf.TableName = dbd.TableReference
                         LEFT JOIN dbo.SDATAFIELDREF AS sdfr ON sdfr.FieldName = sdtf.DataRef
                         LEFT JOIN dbo.SDATAFIELDREFTXT AS sdfrt ON sdfrt.FieldName = sdfr.FieldName
                         LEFT JOIN PCMWFDEFTABLEBODY as tBody ON tBody.TableName = dbd.TableReference   
                    WHERE (tBody.TableName = '" + EscapeSqlLiteral(tableRef) + @"') 
                         AND (dbd.BizProcessID = '" + EscapeSqlLiteral(bizProcId) + @"')
                         AND (dbd.TableReference = '" + EscapeSqlLiteral(tableRef) + @"')
                         AND (dbd.TaskID = '" + EscapeSqlLiteral(taskId) + @"')
                         AND (sdfrt.[LangId] = '" + EscapeSqlLiteral(langId) + @"' OR sdfrt.FieldName IS NULL) 
                         AND (dbd.FieldID != 'HeaderSequence')
                    ORDER BY sdtf.SeqNum";

                query.Append(commandText);

                result = access.ExecuteToDictionary(_dbParameterIn, ref _dbParameterOut, commandText, ref errorMessage);
                // Runs only after the field rows are loaded, because it changes those same
                // dictionaries in place.
                ProcessComboBox(result, access, _dbParameterIn, _dbParameterOut, errorMessage);
            }

            return result;
        }

        /// <summary>
        /// fungsi ini akan mengambil data tipe combobox
        /// fungsi ini melanjutkan fungsi GetDefBizDataByTaskId
        /// </summary>
        /// <param name="_result"></param>
        /// <param name="dbAccess"></param>
        /// <param name="paramIn"></param>
        /// <param name="paramOut"></param>
        /// <param name="errorMessage"></param>
        private void ProcessComboBox(List<Dictionary<string, object>> _result, DbAccess dbAccess, DbParameter[] paramIn, DbParameter[] paramOut, string errorMessage)
        {
            // Works on the list passed in: each row with a non-blank TableRef gets a FixedValue
            // string built from that table's combo box list, and rows without one are left as they
            // are.
            string commandText;
            foreach (Dictionary<string, object> fields in _result)
            {
                // Each row from GetDefBizDataByTaskId has a TableRef key, but a NULL value reads
                // as an empty string and the row is skipped.
                var tableName = fields["TableRef"].ToString();
                if (!string.IsNullOrWhiteSpace(tableName))
                {
                    commandText = "EXEC dbo.GetComboBoxList @TableName = N'" + EscapeSqlLiteral(tableName) + @"'";
                    // The procedure returns one row per option, whose first two columns are read
                    // below as the value and its text.
                    var comboboxRows = dbAccess.ExecuteToDictionary(paramIn, ref paramOut, commandText, ref errorMessage);

                    StringBuilder fixedValue = new StringBuilder();

                    if (comboboxRows != null && comboboxRows.Count > 0)
                    {
                        // The first two entries of each row dictionary, in enumeration order,
                        // become "value=text". For example, rows (A, Annual) and (S, Sick) give
                        // "A=Annual||S=Sick".
                        var comboboxValueList = comboboxRows.Select(comboboxRow => string.Format("{0}={1}", comboboxRow.ElementAt(0).Value, comboboxRow.ElementAt(1).Value)).ToList();
                        foreach (var comboboxValue in comboboxValueList)
                        {
                            if (fixedValue.Length > 0)
                            {
                                fixedValue = fixedValue.Append(@"||" + comboboxValue);
                            }
                            else
                            {
                                fixedValue = fixedValue.Append(comboboxValue);
                            }
                        }
                    }

                    // The old FixedValue is always replaced, so a table with no options leaves an
                    // empty string.
                    fields["FixedValue"] = fixedValue.ToString();
                    
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal. For example,
        /// it's becomes it''s. A null input returns null, which string concatenation turns into an
        /// empty literal.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
