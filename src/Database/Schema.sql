-- AdministrationLib 数据库结构 (SQL Server)
-- 公文、评论、阅读记录
CREATE TABLE Office_Document (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    DocCode nvarchar(100),
    Title nvarchar(500),
    Content nvarchar(max),
    ClassID bigint,
    KindID nvarchar(50),
    FileID bigint,
    DocFileID bigint,
    FileNum int,
    Hits int,
    SendOrg nvarchar(200),
    SendDate datetime,
    ValidData datetime,
    Status int,
    TimeMsg int,
    ChiefRelateUser bigint,
    ChiefRelateUserName nvarchar(max),
    MinorRelateUser bigint,
    MinorRelateUserName nvarchar(max),
    CreateUserID bigint,
    CreateDate datetime
)
GO
CREATE TABLE Office_Comment (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    TableName varchar(100),
    CID bigint,
    Content nvarchar(max),
    ReplyID bigint,
    ReplyCount int,
    CreateUserID bigint,
    CreateDate datetime
)
GO
CREATE TABLE Office_ReadLog (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    DataTable varchar(100),
    CID bigint,
    ReadUserID bigint,
    ReadTime datetime
)
GO
-- 接收人：RID 为一组，TypeID 1 用户 2 部门 3 岗位
CREATE TABLE Office_RelateUser (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    RID bigint,
    TableName varchar(100),
    RelateID bigint,
    TypeID int,
    CID bigint
)
GO
CREATE TABLE Office_UserDelete (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    TableName varchar(100),
    CID bigint,
    UserID bigint
)
GO
-- 内部邮件
CREATE TABLE Office_Mail (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    Title nvarchar(2000),
    Content nvarchar(max),
    MainUserID varchar(max),
    MinorUserID varchar(max),
    MainUser int,
    MinorUser int,
    Status int,
    TimeMsg int,
    SendTag bigint,
    FileID bigint,
    FileCount int,
    SourceMailID bigint,
    LastType int,
    Hits int,
    ReadCount int,
    CommentCount int,
    SendDate datetime,
    CreateUserID bigint,
    CreateDate datetime
)
GO
-- 收件人：TypeID 1 主送 2 抄送
CREATE TABLE Office_MailUser (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    MailID bigint,
    UserID bigint,
    TypeID int,
    ReadCount int,
    ReadTime datetime,
    LastReadTime datetime,
    NewComment int
)
GO
CREATE TABLE Office_MailTags (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    MailID bigint,
    UserID bigint,
    TagID bigint
)
GO
CREATE TABLE Office_Contact (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100)
)
GO
-- 新闻资料
CREATE TABLE WEB_Resource (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    ResourceID bigint,
    KindID bigint,
    Title nvarchar(500),
    Content nvarchar(max),
    State int,
    StartDate datetime,
    LimitDay int,
    Hits int,
    CreateBy bigint,
    CreateDate datetime
)
GO
CREATE TABLE WEB_ResourceKind (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    KindName nvarchar(200),
    IsShare int,
    OrderID int,
    CreateUserID bigint
)
GO
-- 系统
CREATE TABLE System_Users (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    UserID bigint,
    UserName nvarchar(100),
    Account varchar(100),
    MobilePhone varchar(50),
    Sex nvarchar(10),
    DepartmentID bigint,
    Post varchar(20),
    Business varchar(20),
    SalaryLevel varchar(20),
    EduLevel varchar(20),
    OrderID int,
    WorkDate datetime,
    UserStatus int,
    IsDifficulty int DEFAULT 0,
    ShowState int
)
GO
CREATE TABLE System_Department (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    DepartmentID bigint,
    DepartmentName nvarchar(200),
    AncestorName nvarchar(1000),
    OrderStr varchar(200)
)
GO
CREATE TABLE System_UserDepartment (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    UserID bigint,
    DepartmentID bigint
)
GO
CREATE TABLE System_RoleUser (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    RoleID bigint,
    UserID bigint
)
GO
CREATE TABLE System_ParamValue (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    ParamTypeID varchar(50),
    ParamValueID bigint,
    ParamValue nvarchar(500),
    ParamValueName nvarchar(200),
    OrderID int
)
GO
CREATE TABLE System_TimeMessage (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    ToUserID bigint,
    SendUserID bigint,
    Content nvarchar(max),
    Location nvarchar(1000),
    TypeID bigint,
    WorkID bigint,
    BusinessDateTime datetime,
    IsWake int DEFAULT 0,
    IsRead int DEFAULT 0,
    ReadDateTime datetime,
    Remark nvarchar(1000)
)
GO
CREATE TABLE System_File (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    FileID bigint,
    FileName nvarchar(500),
    CreateUserID bigint
)
GO
-- 已发出的最大附件组编号 (一行)
CREATE TABLE System_FileNo (
    FileID bigint
)
GO
INSERT INTO System_FileNo (FileID) VALUES (0)
GO
CREATE TABLE System_Group (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(200),
    TableName varchar(100),
    IsPublic int,
    CreateUserID bigint,
    CreateDate datetime
)
GO
CREATE TABLE System_GroupList (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    GroupID bigint,
    ContactID bigint
)
GO
CREATE TABLE System_Log (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    TableName varchar(100),
    OperatorType varchar(20),
    LoggerType varchar(20),
    UserID bigint,
    LogTime datetime
)
GO
CREATE TABLE System_MobileMsgPush (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    TypeID int,
    WorkID bigint,
    UserID bigint,
    IsRead int DEFAULT 0
)
GO
-- 人事异动：每行为一次部门异动
CREATE TABLE HR_ChangeDetail (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    UserID bigint,
    DepartmentID bigint,
    ChangeDate datetime
)
GO
-- 印章
CREATE TABLE WF_StampManage (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    StampName nvarchar(200),
    StampTypeID bigint,
    SourceId bigint,
    State int DEFAULT 0,
    CreateUserId bigint,
    CreateTime datetime,
    UpdateUserId bigint,
    UpdateTime datetime
)
GO
CREATE TABLE Administration_StampType (
    StampTypeID bigint IDENTITY(1,1) PRIMARY KEY,
    StampTypeName nvarchar(250),
    FatherID varchar(250),
    AncestorID varchar(250),
    AncestorName nvarchar(1000),
    LayerID int,
    OrderID int,
    Flag varchar(50),
    Remark nvarchar(1000),
    StyleID varchar(50),
    ReportID varchar(50)
)
GO
