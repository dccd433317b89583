using System;
using TorraTra.ServerAdmin;

namespace ServerAdminExample
{
    /// <summary>
    /// Logs on to a server as an administrator, lists its users and groups, and logs off.
    /// Arguments: [SERVER [USER [PASSWORD]]], by default the sample server TORRATRAS, ADMIN, ADMIN.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string server = args.Length > 0 ? args[0] : "TORRATRAS";
            string user = args.Length > 1 ? args[1] : "ADMIN";
            string password = args.Length > 2 ? args[2] : "ADMIN";

            int ret = ctsa.Logon(user, password, "", server);
            if (ret != 0)
            {
                Console.WriteLine("Logon failed - Error: " + ret);
                return 1;
            }

            ctsa.USRINFO usr = new ctsa.USRINFO();
            while (ctsa.UserNext(ref usr))
                Console.WriteLine("user  " + usr.usr_id + "  groups: " + usr.usr_group);

            ctsa.GRPINFO grp = new ctsa.GRPINFO();
            while (ctsa.GroupNext(ref grp))
                Console.WriteLine("group " + grp.grp_id + "  " + grp.grp_desc);

            ctsa.Logof();
            return 0;
        }
    }
}
