/*
 * Plain data holder pairing a user name with a contribution count.
 */
namespace WikiUser
{
    public class UserInfo
    {
        public string UserName { get; set; }
        public int Contribution { get; set; }
    }
}
