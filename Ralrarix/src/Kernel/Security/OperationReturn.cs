namespace Ralrarix.Kernel.Security
{
    /// <summary>
    /// 用户管理操作的返回结果
    /// <remarks>只作为IUserManageService的返回类型出现,仓库中没有实现者也没有读取者</remarks>
    /// </summary>
    public class OperationReturn
    {
    }
}
