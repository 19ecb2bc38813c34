/*
 * Builds a group definition from the command line and hands it to ADUpdater to sync into the
 * directory. The arguments are the LDAP path, a GroupDefinitionMode name, the group prefix, then
 * any number of colon-separated resources. Entries rejected with a PolicyException are reported
 * and skipped, while the rest still sync.
 */
using System;
using System.Security.Policy;

namespace VelneRia.ADGroupManager
{
    /* Defines groups from the command line and syncs them into the directory. */
    public class Program
    {
        private const string CONTAINERNAME = "Users";
        private const string USAGE = "Usage: SyncGroups.exe LDAPPath Mode Prefix groupToken:userId[:subGroupToken] ...";

        public static int Main(string[] args)
        {
            // Three arguments with no resources still pass and sync an empty definition.
            if (args.Length < 3)
            {
                Console.Error.WriteLine(USAGE);
                return 1;
            }

            GroupDefinitionMode mode = (GroupDefinitionMode)Enum.Parse(typeof(GroupDefinitionMode), args[1]);
            GroupDefinition definition = new GroupDefinition(mode, args[2], CONTAINERNAME, args[0]);

            for (int i = 3; i < args.Length; i++)
            {
                string[] entry = args[i].Split(':');
                try
                {
                    // "1234:jsmith" takes the two-part overload, while "1234:jsmith:Dev" passes
                    // "Dev" as the sub-group token.
                    if (entry.Length == 2)
                        definition.AddResourceToGroupDefinition(entry[0], entry[1]);
                    else
                        definition.AddResourceToGroupDefinition(entry[0], entry[1], entry[2]);
                }
                catch (PolicyException e)
                {
                    Console.WriteLine(args[i] + ": " + e.Message);
                }
            }

            Console.WriteLine("Groups in definition: " + definition.GroupsInDefinition);
            Console.WriteLine("Resources in definition: " + definition.TotalResourcesInDefinition);

            new ADUpdater(definition).SyncGroups();
            return 0;
        }
    }
}
