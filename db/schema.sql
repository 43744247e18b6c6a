-- The database that the library reads (T-SQL): its tables, with the columns the code reads, and
-- the stored procedures it runs. Dates are yyyymmdd text.

-- System: table catalog, users, login tokens, files, parameters, messages, mobile menus
CREATE TABLE STABLECATALOG (TableName VARCHAR(50), TableType VARCHAR(2), StoreTable VARCHAR(50))
CREATE TABLE SUSERGENERALDATA (UserName VARCHAR(50), EmployeeID VARCHAR(18))
CREATE TABLE SUSERTOKEN (Token VARCHAR(100), UserName VARCHAR(50))
CREATE TABLE SUSERPHOTO (UserName VARCHAR(50), Photo VARCHAR(200))
CREATE TABLE SFILECATALOG (Id VARCHAR(18), FileName VARCHAR(200), FileData IMAGE)
CREATE TABLE PCMEPGENPARAM (Parameter VARCHAR(50), Value1 VARCHAR(100))
CREATE TABLE SMESSAGECATALOG (MessageId VARCHAR(20), LangId VARCHAR(5), Message VARCHAR(500))
CREATE TABLE SMENUMOBILE (MenuId VARCHAR(20), Title VARCHAR(100), MenuType VARCHAR(3), LangId VARCHAR(5), Sequence INT, Active VARCHAR(1))

-- Employees: personal data, assignment, grade, communication, hiring, quotas, leave, schedule
CREATE TABLE PHRPA0001 (EmployeeID VARCHAR(18), StartDate VARCHAR(8), EndDate VARCHAR(8), FullName VARCHAR(100), BirthDate VARCHAR(8), FileID VARCHAR(18))
CREATE TABLE PHRPA0002 (EmployeeID VARCHAR(18), StartDate VARCHAR(8), EndDate VARCHAR(8), CompanyID VARCHAR(10), EmployeeArea VARCHAR(10), EmployeeOffice VARCHAR(10), Position VARCHAR(18), PayrollGroup VARCHAR(10))
CREATE TABLE PHRPA0003 (EmployeeID VARCHAR(18), StartDate VARCHAR(8), EndDate VARCHAR(8), PayrollGrade VARCHAR(10))
CREATE TABLE PHRPA0012 (EmployeeID VARCHAR(18), StartDate VARCHAR(8), EndDate VARCHAR(8), CommunicationType VARCHAR(4), CommunicationDescription VARCHAR(100))
CREATE TABLE PHRPA0015 (EmployeeID VARCHAR(18), HiringDate VARCHAR(8))
CREATE TABLE PHRPA0017 (EmployeeID VARCHAR(18), AbsenceQuotaType VARCHAR(8), StartDate VARCHAR(8), EndDate VARCHAR(8), StartDeduction VARCHAR(8), EndDeduction VARCHAR(8), OriginalQuota INT, RemainQuota INT)
CREATE TABLE PHRPA0018 (EmployeeID VARCHAR(18), StartDate VARCHAR(8), EndDate VARCHAR(8))
CREATE TABLE PHRPA0025 (EmployeeID VARCHAR(18), StartDate VARCHAR(8), EndDate VARCHAR(8), WorkScheduleType VARCHAR(20))

-- Organization and payroll
CREATE TABLE PHROM0001 (ObjectClass VARCHAR(2), ObjectID VARCHAR(18), StartDate VARCHAR(8), EndDate VARCHAR(8), ObjectDescription VARCHAR(100))
CREATE TABLE PCMEPCOMPID (CompanyID VARCHAR(10), CompanyDescription VARCHAR(100))
CREATE TABLE PCMEPEMPAREA (EmployeeArea VARCHAR(10), EmployeeAreaDescription VARCHAR(100))
CREATE TABLE PCMEPEMPOFF (EmployeeOffice VARCHAR(10), EmployeeOfficeDesc VARCHAR(100), StartDate VARCHAR(8), EndDate VARCHAR(8), LintangSelatan FLOAT, LintangUtara FLOAT)
CREATE TABLE PHRPYPGRAD (PayrollGrade VARCHAR(10), PayrollGradeDescription VARCHAR(100))
CREATE TABLE PHRPYPGCTRL (PayrollGroup VARCHAR(10), PayrollControlStatus VARCHAR(10))
CREATE TABLE PHRPYRESULT (EmployeeID VARCHAR(18), PayPeriod VARCHAR(8), Running VARCHAR(4), PayType VARCHAR(8), WageType VARCHAR(8), WageTypeDesc VARCHAR(100), Amount FLOAT)
CREATE TABLE PCMTRANSITEM (ItemType VARCHAR(20), ItemCode VARCHAR(20), ItemDescription VARCHAR(100))

-- Time: absence and quota types, attendance and day types, schedule calendar, clock records
CREATE TABLE PHRTMABSTYP (AbsenceType VARCHAR(8), AbsenceTypeDesc VARCHAR(100), StartDate VARCHAR(8), EndDate VARCHAR(8), AbsenceQuotaType VARCHAR(8), QuotaDeduction VARCHAR(1), LeaveQuota VARCHAR(20), OriginalQuotaVisible VARCHAR(20), RemainQuotaVisible VARCHAR(20))
CREATE TABLE PHRTMQUOTYP (AbsenceQuotaType VARCHAR(8), AbsenceQuotaTypeDesc VARCHAR(100))
CREATE TABLE PHRTMATTTYP (AttendanceType VARCHAR(8), AttendanceTypeDesc VARCHAR(100), StartDate VARCHAR(8), EndDate VARCHAR(8))
CREATE TABLE PHRTMDAYTYP (DayType VARCHAR(8), DayTypeDescription VARCHAR(100), StartDate VARCHAR(8), EndDate VARCHAR(8), StartTime VARCHAR(5), EndTime VARCHAR(5), Flag VARCHAR(10))
CREATE TABLE PHRTMWSCAL (WorkScheduleType VARCHAR(20), DateSpecified VARCHAR(8), DayType VARCHAR(8))
CREATE TABLE PHRTMCLOCK (EmployeeID VARCHAR(18), ClockDate VARCHAR(8), ClockIn VARCHAR(5), ClockOut VARCHAR(5))

-- Workflow definitions and forms
CREATE TABLE PCMWFDEFBIZPROC (BizProcessID VARCHAR(20), BizProcessName VARCHAR(100), BizFlowID VARCHAR(20), Active VARCHAR(1))
CREATE TABLE PCMWFDEFBIZFLOW (BizFlowID VARCHAR(20), BizFlowName VARCHAR(100), Active VARCHAR(1))
CREATE TABLE PCMWFDEFTASK (BizFlowID VARCHAR(20), TaskID VARCHAR(20), TaskName VARCHAR(100), Active VARCHAR(1))
CREATE TABLE PCMWFDEFBIZDATA (BizProcessID VARCHAR(20), TaskID VARCHAR(20), TableReference VARCHAR(50), FieldID VARCHAR(50), IsReadOnly VARCHAR(1), IsRequired VARCHAR(1), IsMobileView VARCHAR(1))
CREATE TABLE PCMWFDEFTABLEBODY (TableName VARCHAR(50), Title VARCHAR(100))
CREATE TABLE SDATATABLEFIELD (TableName VARCHAR(50), FieldName VARCHAR(50), SeqNum INT, DataType VARCHAR(20), FormatRef VARCHAR(20), DataRef VARCHAR(50), TableRef VARCHAR(50), FixedValue VARCHAR(500), DefaultValue VARCHAR(100))
CREATE TABLE SDATAFIELDREF (FieldName VARCHAR(50), HelpDescription VARCHAR(200))
CREATE TABLE SDATAFIELDREFTXT (FieldName VARCHAR(50), LangId VARCHAR(5), HeaderTitle VARCHAR(100))
CREATE TABLE PCMWFCUSTGRUPAPPR (RoleID VARCHAR(20), EmployeeID VARCHAR(18))

-- Workflow requests: running (RUN) and history (HIS)
CREATE TABLE PCMWFRUNMAIN (RegID INT, BizProcID VARCHAR(20), BizflowID VARCHAR(20), TaskIDLast VARCHAR(20), FlowType VARCHAR(3), WorkflowStatus VARCHAR(1), EmpIDCreate VARCHAR(18), EmpIDAs VARCHAR(18), UserCreate VARCHAR(50), UserAs VARCHAR(50), Subject VARCHAR(200), Description VARCHAR(500), CreateDate VARCHAR(14), ChangeDate VARCHAR(14))
CREATE TABLE PCMWFHISMAIN (RegID INT, BizProcID VARCHAR(20), BizflowID VARCHAR(20), TaskIDLast VARCHAR(20), FlowType VARCHAR(3), WorkflowStatus VARCHAR(1), EmpIDCreate VARCHAR(18), EmpIDAs VARCHAR(18), UserCreate VARCHAR(50), UserAs VARCHAR(50), Subject VARCHAR(200), Description VARCHAR(500), CreateDate VARCHAR(14), ChangeDate VARCHAR(14))
CREATE TABLE PCMWFRUNTASK (RegID INT, Sequence INT, BizFlowID VARCHAR(20), TaskID VARCHAR(20), BizFlowIDRun VARCHAR(20), TaskIDRun VARCHAR(20), FlowType VARCHAR(3), TaskStatus VARCHAR(1), ExecuteUser VARCHAR(50), ExecuteDate VARCHAR(14), InboundDate VARCHAR(14))
CREATE TABLE PCMWFHISTASK (RegID INT, Sequence INT, BizFlowID VARCHAR(20), TaskID VARCHAR(20), BizFlowIDRun VARCHAR(20), TaskIDRun VARCHAR(20), FlowType VARCHAR(3), TaskStatus VARCHAR(1), ExecuteUser VARCHAR(50), ExecuteDate VARCHAR(14), InboundDate VARCHAR(14))
CREATE TABLE PCMWFRUNPIC (RegID INT, Sequence INT, PICUser VARCHAR(50), PICEmpID VARCHAR(18), PICPosition VARCHAR(18), PICGroup VARCHAR(20), IsExecute VARCHAR(1))
CREATE TABLE PCMWFHISPIC (RegID INT, Sequence INT, PICUser VARCHAR(50), PICEmpID VARCHAR(18), PICPosition VARCHAR(18), PICGroup VARCHAR(20), IsExecute VARCHAR(1))
CREATE TABLE PCMWFRUNAPPR (RegID INT, Sequence INT, EmployeeID VARCHAR(18), Position VARCHAR(18), Groups VARCHAR(20))
CREATE TABLE PCMWFHISAPPR (RegID INT, Sequence INT, EmployeeID VARCHAR(18), Position VARCHAR(18), Groups VARCHAR(20))
CREATE TABLE PCMWFRUNBIZDATA (RegID INT, BizProcessID VARCHAR(20))
CREATE TABLE PCMWFHISBIZDATA (RegID INT, BizProcessID VARCHAR(20))
CREATE TABLE PCMWFRUNATTACHMENT (RegID INT, Sequence INT, FileName VARCHAR(200), IsPrivate VARCHAR(1))
CREATE TABLE PCMWFRUNCOMMENT (RegID INT, Sequence INT, EmployeeIDApprover VARCHAR(18), Message VARCHAR(500), MessageIsPrivate VARCHAR(1))
GO

-- The rows of a reference table, its first column the key and its second the text.
CREATE PROCEDURE dbo.GetComboBoxList @TableName NVARCHAR(128)
AS
EXEC('SELECT * FROM ' + QUOTENAME(@TableName))
GO

-- The transaction items of one type.
CREATE PROCEDURE dbo.GetTransItemByItemType @itemType NVARCHAR(20)
AS
SELECT ItemType, ItemCode, ItemDescription
FROM PCMTRANSITEM
WHERE ItemType = @itemType
ORDER BY ItemCode
GO

-- A quota-deducting leave from @SDate to @EDate: its WORK days on the employee's schedule, and
-- the quota of its quota type whose deduction period holds @SDate.
CREATE PROCEDURE dbo.WFLeaveBlockDetail @EmpId VARCHAR(18), @SDate VARCHAR(8), @EDate VARCHAR(8), @absenceType VARCHAR(8),
    @regId VARCHAR(8), @langid VARCHAR(8), @leaveBlockList VARCHAR(8)
AS
BEGIN
    DECLARE @taken INT = 0
    SELECT @taken = COUNT(c.DateSpecified)
    FROM PHRPA0025 md25, PHRTMWSCAL c
    WHERE md25.EmployeeID = @EmpId AND md25.StartDate <= @SDate AND md25.EndDate >= @SDate
        AND c.WorkScheduleType = md25.WorkScheduleType AND c.DateSpecified >= @SDate AND c.DateSpecified <= @EDate
        AND (SELECT TOP(1) Flag FROM PHRTMDAYTYP dt WHERE dt.DayType = c.DayType) = 'WORK'
    SELECT @taken TotalAbsenceTaken, typ.OriginalQuotaVisible, typ.RemainQuotaVisible,
        quota.OriginalQuota, quota.RemainQuota, typ.AbsenceQuotaType,
        quota.StartDate QuotaStartDate, quota.EndDate QuotaEndDate, quota.StartDeduction QuotaStDate, quota.EndDeduction QuotaEnDate,
        '' QuotaSeq, quota.RemainQuota - @taken TotalRemainingQuota, @taken QuotaTaken, '' WarningType, '' WarningText
    FROM PHRTMABSTYP typ
        LEFT JOIN PHRPA0017 quota ON quota.EmployeeID = @EmpId AND quota.AbsenceQuotaType = typ.AbsenceQuotaType
            AND quota.StartDeduction <= @SDate AND quota.EndDeduction >= @SDate
    WHERE typ.AbsenceType = @absenceType
END
GO

-- The payslip lines of one employee, period, run and pay type.
CREATE PROCEDURE dbo.PRPTPYPAYSLIP @PayPeriod VARCHAR(8), @EmpID VARCHAR(18), @Running VARCHAR(4), @PayType VARCHAR(8)
AS
SELECT EmployeeID, PayPeriod, Running, PayType, WageType, WageTypeDesc, Amount
FROM PHRPYRESULT
WHERE EmployeeID = @EmpID AND PayPeriod = @PayPeriod AND Running = @Running AND PayType = @PayType
ORDER BY WageType
GO

-- Each scheduled day of the employee in @Period (yyyymm), with its day type and clock times.
CREATE PROCEDURE dbo.GETTIMESHEETMOBILE @Period VARCHAR(6), @EmployeeID VARCHAR(18)
AS
SELECT cal.DateSpecified AS [Date], cal.DayType, typ.DayTypeDescription, clock.ClockIn, clock.ClockOut
FROM PHRPA0025 md25
    JOIN PHRTMWSCAL cal ON cal.WorkScheduleType = md25.WorkScheduleType
        AND cal.DateSpecified >= md25.StartDate AND cal.DateSpecified <= md25.EndDate
    LEFT JOIN PHRTMDAYTYP typ ON typ.DayType = cal.DayType
    LEFT JOIN PHRTMCLOCK clock ON clock.EmployeeID = md25.EmployeeID AND clock.ClockDate = cal.DateSpecified
WHERE md25.EmployeeID = @EmployeeID AND SUBSTRING(cal.DateSpecified, 1, 6) = @Period
ORDER BY cal.DateSpecified
GO
