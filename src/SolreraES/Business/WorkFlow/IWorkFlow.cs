/*
 * A contract for turning a signed-in UserData into its UserLogin ids.
 */
namespace SoldeVex.SolreraES.Business.WorkFlow
{
    public interface IWorkFlow
    {
        UserLogin GetUserLogin(UserData user);
    }
}
