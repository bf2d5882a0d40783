/*
 * Carries a database name, user name and password as public mutable fields, which the constructor
 * sets together.
 */
namespace PokerShowdown_BusinessLogic
{
    public class DBInfo
    {
        public string DBName;
        public string DBUserName;
        public string DBPassword;

        public DBInfo(string db_name, string db_username, string db_password) 
        {
            DBName = db_name;
            DBUserName = db_username;
            DBPassword = db_password;
        }
    }
}
