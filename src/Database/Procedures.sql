-- AdministrationLib 存储过程 (SQL Server)
-- 分页：@Page 从 0 开始；列表按新到旧；以","隔开的列表按集合匹配
-- 1. 收到的邮件
CREATE PROCEDURE Office_Mail_Search
    @UserID bigint,
    @Page int = 0,
    @PageSize int = 20,
    @IsRead int = null
AS
BEGIN
    SET NOCOUNT ON
    Select * From (
        Select ROW_NUMBER() Over(Order By A.ID Desc) As RowNum,
            A.ID,A.Title,A.SendTag,A.FileCount,A.CommentCount,A.LastType,A.SendDate,A.CreateUserID,
            U.UserName As SendUserName,M.TypeID,IsNull(M.ReadCount,0) As ReadCount,M.NewComment
        From Office_MailUser M WITH(NOLOCK)
        Inner Join Office_Mail A WITH(NOLOCK) On M.MailID=A.ID
        Left Join System_Users U WITH(NOLOCK) On A.CreateUserID=U.UserID
        Where M.UserID=@UserID And A.Status=1
            And (@IsRead Is Null Or (@IsRead=0 And IsNull(M.ReadCount,0)=0) Or (@IsRead=1 And IsNull(M.ReadCount,0)>0))
    ) T
    Where RowNum > @Page*@PageSize And RowNum <= (@Page+1)*@PageSize
    Order By RowNum
END
GO
-- 2. 首页邮件
CREATE PROCEDURE Office_Mail_HomeSearch
    @UserID bigint,
    @Num int = 10
AS
BEGIN
    SET NOCOUNT ON
    Exec Office_Mail_Search @UserID, 0, @Num
END
GO
-- 3. 已发邮件
CREATE PROCEDURE Office_Mail_SendSearch
    @UserID bigint,
    @Page int = 0,
    @PageSize int = 20
AS
BEGIN
    SET NOCOUNT ON
    Select * From (
        Select ROW_NUMBER() Over(Order By A.ID Desc) As RowNum,A.*
        From Office_Mail A WITH(NOLOCK)
        Where A.CreateUserID=@UserID
            And Not Exists(Select 1 From Office_UserDelete D WITH(NOLOCK) Where D.TableName='Office_Mail_Send' And D.CID=A.ID And D.UserID=@UserID)
    ) T
    Where RowNum > @Page*@PageSize And RowNum <= (@Page+1)*@PageSize
    Order By RowNum
END
GO
-- 4. 邮件阅读情况：@Flag 1 已读 2 未读
CREATE PROCEDURE Office_Mail_ReadLog
    @MailID bigint,
    @Flag int = 0,
    @Page int = 0,
    @PageSize int = 20
AS
BEGIN
    SET NOCOUNT ON
    Select * From (
        Select ROW_NUMBER() Over(Order By A.ID) As RowNum,
            A.UserID,U.UserName,A.TypeID,IsNull(A.ReadCount,0) As ReadCount,A.ReadTime
        From Office_MailUser A WITH(NOLOCK)
        Left Join System_Users U WITH(NOLOCK) On A.UserID=U.UserID
        Where A.MailID=@MailID
            And (IsNull(@Flag,0) Not In (1,2) Or (@Flag=1 And IsNull(A.ReadCount,0)>0) Or (@Flag=2 And IsNull(A.ReadCount,0)=0))
    ) T
    Where RowNum > @Page*@PageSize And RowNum <= (@Page+1)*@PageSize
    Order By RowNum
END
GO
-- 5. 邮件收件人：1 主送 2 抄送，0 为全体在职有账号的用户
CREATE PROCEDURE Office_Mail_Send_InsertUser
    @MailID bigint,
    @MainUserID varchar(max) = '',
    @MinorUserID varchar(max) = '',
    @BatchNo varchar(20) = '1',
    @TimeMsg bigint = 0,
    @Status bigint = 0,
    @UserID bigint = 0,
    @Title varchar(max) = ''
AS
BEGIN
    SET NOCOUNT ON
    Declare @TypeID int,@List varchar(max)
    Set @TypeID=1
    While @TypeID<=2
    Begin
        Set @List=','+IsNull(Case When @TypeID=1 Then @MainUserID Else @MinorUserID End,'')+','
        Insert Into Office_MailUser(TypeID,MailID,UserID)
        Select @TypeID,@MailID,A.UserID From System_Users A WITH(NOLOCK)
        Where @List Like '%,'+Convert(varchar(20),A.UserID)+',%'
            And Not Exists(Select 1 From Office_MailUser R WITH(NOLOCK) Where R.MailID=@MailID And R.UserID=A.UserID)
        IF @List Like '%,0,%'
            Insert Into Office_MailUser(TypeID,MailID,UserID)
            Select @TypeID,@MailID,A.UserID From System_Users A WITH(NOLOCK)
            Left Join System_ParamValue P WITH(NOLOCK) ON P.ParamTypeID='10052006' And P.ParamValue=A.UserID
            Left Join Office_MailUser R WITH(NOLOCK) ON R.MailID=@MailID And R.UserID=A.UserID
            Where R.ID Is Null And P.ID Is Null And IsNull(A.Account,'')!='' And A.UserStatus=1
        Set @TypeID=@TypeID+1
    End
    IF @TimeMsg=1 And @Status=1
        Insert Into System_TimeMessage (ToUserID,SendUserID,[Content],Location,TypeID,WorkID,BusinessDateTime)
        Select Distinct A.UserID,@UserID,'您有新的邮件《'+@Title+'》请及时查看',
        'javascript:top.ActionPerform(''100522'',''内部邮件'',''../OfficeManagement/RoutinelyManager/Mail/MailIndex.aspx?ID='+Convert(varchar(20),@MailID)+''');',
        100522,@MailID,GetDate() From Office_MailUser A WITH(NOLOCK)
        Where MailID=@MailID
            And Not Exists(Select 1 From System_TimeMessage T WITH(NOLOCK) Where T.TypeID=100522 And T.WorkID=@MailID And T.ToUserID=A.UserID)
END
GO
-- 6. 删除邮件：收到的删除收件记录；自己发的草稿删除，其余从已发列表隐藏
CREATE PROCEDURE Office_Mail_Del
    @ID varchar(max),
    @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    Delete From Office_MailUser
    Where UserID=@UserID And ','+@ID+',' Like '%,'+Convert(varchar(20),MailID)+',%'
    Insert Into Office_UserDelete(TableName,CID,UserID)
    Select 'Office_Mail_Send',A.ID,@UserID From Office_Mail A WITH(NOLOCK)
    Where A.CreateUserID=@UserID And IsNull(A.Status,0)<>0 And ','+@ID+',' Like '%,'+Convert(varchar(20),A.ID)+',%'
        And Not Exists(Select 1 From Office_UserDelete D WITH(NOLOCK) Where D.TableName='Office_Mail_Send' And D.CID=A.ID And D.UserID=@UserID)
    Delete From Office_Mail
    Where CreateUserID=@UserID And IsNull(Status,0)=0 And ','+@ID+',' Like '%,'+Convert(varchar(20),ID)+',%'
END
GO
-- 7. 邮件标签 (参数类型 10052005)
CREATE PROCEDURE Office_Mail_UserTagsSave
    @MailID varchar(max),
    @TagID varchar(max) = '',
    @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    Delete From Office_MailTags
    Where UserID=@UserID And ','+@MailID+',' Like '%,'+Convert(varchar(20),MailID)+',%'
    Insert Into Office_MailTags(MailID,UserID,TagID)
    Select M.ID,@UserID,P.ParamValueID From Office_Mail M WITH(NOLOCK)
    Inner Join System_ParamValue P WITH(NOLOCK) On P.ParamTypeID='10052005'
    Where ','+@MailID+',' Like '%,'+Convert(varchar(20),M.ID)+',%'
        And ','+IsNull(@TagID,'')+',' Like '%,'+Convert(varchar(20),P.ParamValueID)+',%'
END
GO
-- 8. 评论后取消该邮件的提醒
CREATE PROCEDURE Office_Mail_CommentToSendUser
    @MailID bigint,
    @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    Update System_TimeMessage Set IsRead=1,IsWake=1,ReadDateTime=IsNull(ReadDateTime,GetDate())
    Where ToUserID=@UserID And TypeID=100522 And WorkID=@MailID And IsNull(IsRead,0)=0
    Select 100 As Code,'操作成功！' As Summary
END
GO
-- 9. 收到的发文 (规则同 Document.queryMyReceive)；@IsRead 0 未读 1 已读
CREATE PROCEDURE Office_Document_Search
    @UserID bigint,
    @Page int = 0,
    @PageSize int = 20,
    @IsRead int = null
AS
BEGIN
    SET NOCOUNT ON
    Declare @DeptId varchar(20),@PostId varchar(20),@ChangeDate datetime
    Select @DeptId=DepartmentID,@PostId=IsNull(Post,'0') From System_Users WITH(NOLOCK) Where UserID=@UserID
    IF Exists(Select 1 From System_ParamValue WITH(NOLOCK) Where ParamTypeID='10052002' And ParamValueID=1 And ParamValue='1')
        Select @ChangeDate=Max(ChangeDate) From HR_ChangeDetail WITH(NOLOCK) Where UserID=@UserID
    Select * From (
        Select ROW_NUMBER() Over(Order By A.ID Desc) As RowNum,A.*,U.UserName As SendUserName,
            IsNull(R.ReadNum,0) As ReadNum,IsNull(MR.MyReadNum,0) As MyReadNum,P.ParamValueName As ClassName
        From Office_Document A WITH(NOLOCK)
        Left Join System_ParamValue P WITH(NOLOCK) On A.ClassID=P.ParamValueID And P.ParamTypeID='10052001'
        Left Join System_Users U WITH(NOLOCK) On A.CreateUserID=U.UserID
        Left Join (
            Select CID,Count(*) As ReadNum From Office_ReadLog WITH(NOLOCK) Where DataTable='Office_Document' Group By CID
        ) R On A.ID=R.CID
        Left Join (
            Select CID,Count(*) As MyReadNum From Office_ReadLog WITH(NOLOCK) Where DataTable='Office_Document' And ReadUserID=@UserID Group By CID
        ) MR On A.ID=MR.CID
        Where A.ID IN (
            Select RelateID From Office_RelateUser WITH(NOLOCK) Where TableName IN ('Office_Document_C','Office_Document_M') And TypeID=1 And CID=@UserID
            Union
            Select RelateID From Office_RelateUser WITH(NOLOCK) Where TypeID=2 And CID=@DeptId And TableName IN ('Office_Document_C','Office_Document_M')
                And RelateID Not IN (Select RelateID From Office_RelateUser WITH(NOLOCK) Where TypeID=3)
            Union
            Select RelateID From Office_RelateUser WITH(NOLOCK) Where TypeID=3 And CID=@PostId And TableName IN ('Office_Document_C','Office_Document_M')
                And RelateID Not IN (Select RelateID From Office_RelateUser WITH(NOLOCK) Where TypeID=2)
            Union
            Select RelateID From Office_RelateUser WITH(NOLOCK) Where TypeID=3 And CID=@PostId And TableName IN ('Office_Document_C','Office_Document_M')
                And RelateID IN (Select RelateID From Office_RelateUser WITH(NOLOCK) Where TypeID=2 And CID=@DeptId)
        )
        And A.ID Not IN (
            Select CID From Office_UserDelete WITH(NOLOCK) Where TableName='Office_Document' And UserID=@UserID
            Union
            Select CID From Office_UserDelete WITH(NOLOCK) Where TableName='Office_Document_Send'
                And CID Not IN (Select CID From Office_ReadLog WITH(NOLOCK) Where DataTable='Office_Document' And ReadUserID=@UserID)
        )
        And IsNull(A.Status,0)<>0
        And (@ChangeDate Is Null Or Not Exists(
            Select 1 From Office_RelateUser WITH(NOLOCK) Where TypeID=2 And RelateID=A.ID And CID=@DeptId And DateDiff(d,A.SendDate,@ChangeDate)>0))
        And (@IsRead Is Null Or (@IsRead=0 And MR.CID Is Null) Or (@IsRead=1 And MR.CID Is Not Null))
    ) T
    Where RowNum > @Page*@PageSize And RowNum <= (@Page+1)*@PageSize
    Order By RowNum
END
GO
-- 10. 首页发文
CREATE PROCEDURE Office_Document_HomeSearch
    @UserID bigint,
    @Num int = 10
AS
BEGIN
    SET NOCOUNT ON
    Exec Office_Document_Search @UserID, 0, @Num
END
GO
-- 11. 已发的发文
CREATE PROCEDURE Office_Document_Send_Search
    @UserID bigint,
    @Page int = 0,
    @PageSize int = 20
AS
BEGIN
    SET NOCOUNT ON
    Select * From (
        Select ROW_NUMBER() Over(Order By A.ID Desc) As RowNum,A.*,IsNull(R.ReadNum,0) As ReadNum
        From Office_Document A WITH(NOLOCK)
        Left Join (
            Select CID,Count(*) As ReadNum From Office_ReadLog WITH(NOLOCK) Where DataTable='Office_Document' Group By CID
        ) R On A.ID=R.CID
        Where A.CreateUserID=@UserID
            And Not Exists(Select 1 From Office_UserDelete WITH(NOLOCK) Where TableName='Office_Document_Send' And CID=A.ID)
    ) T
    Where RowNum > @Page*@PageSize And RowNum <= (@Page+1)*@PageSize
    Order By RowNum
END
GO
-- 12. 发文接收人：Office_Document_C 主送 Office_Document_M 抄送；TypeID 1 用户 2 部门 3 岗位
CREATE PROCEDURE Office_Document_Send_InsertUser
    @DocumentID bigint,
    @CUserID varchar(max) = '',
    @CDepartmentID varchar(max) = '',
    @CPostId varchar(max) = '',
    @MUserID varchar(max) = '',
    @MDepartmentID varchar(max) = '',
    @MPostId varchar(max) = '',
    @TimeMsg int = 0,
    @Status int = 0,
    @IsEdit int = 0,
    @UserID bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    Declare @RID_C bigint,@RID_M bigint,@RID bigint,@TableName varchar(50),@Users varchar(max),@Departments varchar(max),@Posts varchar(max)
    Select @RID_C=ChiefRelateUser,@RID_M=MinorRelateUser From Office_Document WITH(NOLOCK) Where ID=@DocumentID
    IF @IsEdit=1
        Delete From Office_RelateUser Where RelateID=@DocumentID And TableName IN ('Office_Document_C','Office_Document_M')
    Set @TableName='Office_Document_C'
    While @TableName Is Not Null
    Begin
        IF @TableName='Office_Document_C'
            Select @RID=IsNull(@RID_C,0),@Users=','+IsNull(@CUserID,'')+',',@Departments=','+IsNull(@CDepartmentID,'')+',',@Posts=','+IsNull(@CPostId,'')+','
        Else
            Select @RID=IsNull(@RID_M,0),@Users=','+IsNull(@MUserID,'')+',',@Departments=','+IsNull(@MDepartmentID,'')+',',@Posts=','+IsNull(@MPostId,'')+','
        IF @RID=0
            Select @RID=IsNull(Max(RID),0)+1 From Office_RelateUser WITH(NOLOCK)
        Insert Into Office_RelateUser(RID,TableName,RelateID,TypeID,CID)
        Select @RID,@TableName,@DocumentID,1,UserID From System_Users WITH(NOLOCK) Where @Users Like '%,'+Convert(varchar(20),UserID)+',%'
        Union All
        Select @RID,@TableName,@DocumentID,2,DepartmentID From System_Department WITH(NOLOCK) Where @Departments Like '%,'+Convert(varchar(20),DepartmentID)+',%'
        Union All
        Select @RID,@TableName,@DocumentID,3,ParamValue From System_ParamValue WITH(NOLOCK) Where ParamTypeID='30' And @Posts Like '%,'+ParamValue+',%'
        IF Not Exists(Select 1 From Office_RelateUser WITH(NOLOCK) Where RID=@RID And RelateID=@DocumentID)
            Set @RID=0
        IF @TableName='Office_Document_C'
            Select @RID_C=@RID,@TableName='Office_Document_M'
        Else
            Select @RID_M=@RID,@TableName=Null
    End
    Update Office_Document Set ChiefRelateUser=@RID_C,MinorRelateUser=@RID_M Where ID=@DocumentID
    IF @TimeMsg=1 And @Status=1
        Exec Office_Document_ToMessage @DocumentID, @UserID
END
GO
-- 13. 发文提醒 (TypeID 10052010)：与接收列表同一规则，用户；无岗位时部门；无部门时岗位；两者都有时所选部门中所选岗位的用户
CREATE PROCEDURE Office_Document_ToMessage
    @ID bigint,
    @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    Declare @Title nvarchar(500),@Count int,@DeptNum int,@PostNum int
    Select @Title=Title From Office_Document WITH(NOLOCK) Where ID=@ID
    Select @DeptNum=Count(*) From Office_RelateUser WITH(NOLOCK) Where RelateID=@ID And TableName IN ('Office_Document_C','Office_Document_M') And TypeID=2
    Select @PostNum=Count(*) From Office_RelateUser WITH(NOLOCK) Where RelateID=@ID And TableName IN ('Office_Document_C','Office_Document_M') And TypeID=3
    Insert Into System_TimeMessage (ToUserID,SendUserID,[Content],Location,TypeID,WorkID,BusinessDateTime)
    Select U.UserID,@UserID,'您有新的发文《'+IsNull(@Title,'')+'》请及时查看','',10052010,@ID,GetDate()
    From System_Users U WITH(NOLOCK)
    Where Exists(
            Select 1 From Office_RelateUser R WITH(NOLOCK)
            Where R.RelateID=@ID And R.TableName IN ('Office_Document_C','Office_Document_M')
                And ((R.TypeID=1 And R.CID=U.UserID)
                    Or (R.TypeID=2 And R.CID=U.DepartmentID And @PostNum=0)
                    Or (R.TypeID=3 And R.CID=IsNull(U.Post,'0') And @DeptNum=0)
                    Or (R.TypeID=3 And R.CID=IsNull(U.Post,'0') And Exists(
                        Select 1 From Office_RelateUser D WITH(NOLOCK)
                        Where D.RelateID=@ID And D.TableName IN ('Office_Document_C','Office_Document_M') And D.TypeID=2 And D.CID=U.DepartmentID)))
        )
        And Not Exists(Select 1 From System_TimeMessage T WITH(NOLOCK) Where T.TypeID=10052010 And T.WorkID=@ID And T.ToUserID=U.UserID And IsNull(T.IsRead,0)=0)
    Set @Count=@@ROWCOUNT
    Select 100 As Code,'已提醒'+Convert(varchar(20),@Count)+'人' As Summary
END
GO
-- 14. 评论提醒 (TypeID 101000)：回复提醒被回复的评论者，发文的评论提醒发文者
CREATE PROCEDURE Office_Comment_ToMessage
    @ID bigint,
    @TypeName nvarchar(50) = '',
    @FromUserID bigint
AS
BEGIN
    SET NOCOUNT ON
    Declare @ToUserID bigint,@ReplyID bigint,@TableName varchar(100),@CID bigint
    Select @ReplyID=ReplyID,@TableName=TableName,@CID=CID From Office_Comment WITH(NOLOCK) Where ID=@ID
    IF IsNull(@ReplyID,0)>0
        Select @ToUserID=CreateUserID From Office_Comment WITH(NOLOCK) Where ID=@ReplyID
    Else IF @TableName='Office_Document'
        Select @ToUserID=CreateUserID From Office_Document WITH(NOLOCK) Where ID=@CID
    IF IsNull(@ToUserID,0)>0
    Begin
        Insert Into System_TimeMessage (ToUserID,SendUserID,[Content],Location,TypeID,WorkID,BusinessDateTime)
        Select @ToUserID,@FromUserID,'您有新的'+IsNull(@TypeName,'')+'评论，请及时查看','',101000,@ID,GetDate()
        Select 100 As Code,'提醒已发送！' As Summary
    End
    Else
        Select 0 As Code,'没有需要提醒的人！' As Summary
END
GO
-- 15. 新闻资料 (可见规则同 Resource.getResource)；@IsRead 0 未读 1 已读
CREATE PROCEDURE Office_Resource_Query
    @UserID bigint,
    @Page int = 0,
    @PageSize int = 20,
    @IsRead int = null
AS
BEGIN
    SET NOCOUNT ON
    Select * From (
        Select ROW_NUMBER() Over(Order By A.ID Desc) As RowNum,A.*,B.UserName As CreateUserName,IsNull(R.ReadCount,0) As ReadCount
        From WEB_Resource A WITH(NOLOCK)
        Left Join System_Users B WITH(NOLOCK) On A.CreateBy=B.UserID
        Left Join (
            Select CID,Count(*) As ReadCount From Office_ReadLog WITH(NOLOCK) Where DataTable='WEB_Resource' And ReadUserID=@UserID Group By CID
        ) R On A.ResourceID=R.CID
        Where (
            Exists(
                Select 1 From Office_RelateUser U WITH(NOLOCK)
                Where U.TableName='WEB_Resource' And U.RelateID=A.ResourceID And (
                    U.TypeID=0
                    Or (U.TypeID=1 And U.CID=@UserID)
                    Or (U.TypeID=2 And U.CID IN(Select DepartmentID From System_Users WITH(NOLOCK) Where UserID=@UserID))
                    Or (U.TypeID=3 And U.CID IN(Select RoleID From System_RoleUser WITH(NOLOCK) Where UserID=@UserID))
                )
            )
            Or Not Exists(Select 1 From Office_RelateUser U WITH(NOLOCK) Where U.TableName='WEB_Resource' And U.RelateID=A.ResourceID)
        )
        And (@IsRead Is Null Or (@IsRead=0 And R.CID Is Null) Or (@IsRead=1 And R.CID Is Not Null))
    ) T
    Where RowNum > @Page*@PageSize And RowNum <= (@Page+1)*@PageSize
    Order By RowNum
END
GO
-- 16. 资料类别：@ManageLevel 1 全部，3 自己建的，4 自己建的及共享的
CREATE PROCEDURE Office_ResourceKind_Query
    @UserID bigint,
    @ManageLevel int = 3
AS
BEGIN
    SET NOCOUNT ON
    Select * From WEB_ResourceKind WITH(NOLOCK)
    Where @ManageLevel=1 Or CreateUserID=@UserID Or (@ManageLevel=4 And IsShare=1)
    Order By OrderID,ID
END
GO
-- 17. 印章查询：第一个结果集为总数，第二个为该页
CREATE PROCEDURE Proc_StampManage_Query
    @StampName nvarchar(200) = null,
    @StampTypeID bigint = null,
    @State int = 0,
    @Page int = 0,
    @PageSize int = 20
AS
BEGIN
    SET NOCOUNT ON
    Select Count(*) As TotalCount From WF_StampManage WITH(NOLOCK)
    Where (@StampName Is Null Or StampName Like '%'+@StampName+'%') And (@StampTypeID Is Null Or StampTypeID=@StampTypeID) And IsNull(State,0)=@State
    Select * From (
        Select ROW_NUMBER() Over(Order By A.ID Desc) As RowNum,A.*
        From WF_StampManage A WITH(NOLOCK)
        Where (@StampName Is Null Or A.StampName Like '%'+@StampName+'%') And (@StampTypeID Is Null Or A.StampTypeID=@StampTypeID) And IsNull(A.State,0)=@State
    ) T
    Where RowNum > @Page*@PageSize And RowNum <= (@Page+1)*@PageSize
    Order By RowNum
END
GO
