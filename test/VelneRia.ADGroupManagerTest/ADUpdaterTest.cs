/*
 * Integration tests that build a GroupDefinition, sync it through ADUpdater against the LDAP
 * server on localhost:3389, then read group membership back with DirectoryEntry. Each test syncs
 * twice, so the second sync checks that an existing group is updated rather than only created.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using NUnit.Framework;
using VelneRia.ADGroupManager;

namespace VelneRia.ADGroupManagerTest
{
    /* Runs against the Active Directory stand-in in stubs/ldap, which test.sh starts. */
    [TestFixture]
    public class ADUpdaterTest
    {
        private const string LDAPPATH = "LDAP://localhost:3389/DC=VelneRia,DC=com";
        /// <summary>
        /// {0} takes the full group name, looked up under CN=Users, the container each
        /// GroupDefinition is given.
        /// </summary>
        private const string GROUPPATH = "LDAP://localhost:3389/CN={0},CN=Users,DC=VelneRia,DC=com";

        string prefix;

        /// <summary>
        /// ToString("N") gives 32 hex digits without hyphens, so names take the form Sync followed
        /// by eight hex digits.
        /// </summary>
        [SetUp]
        public void Setup()
        {
            /* a prefix of each test's own, so that the groups of an earlier run on the same server don't count */
            prefix = "Sync" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Test]
        public void TestSyncFlatGroups()
        {
            GroupDefinition definition = new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenMode, prefix, "Users", LDAPPATH);
            definition.AddResourceToGroupDefinition("1234", "jsmith");
            definition.AddResourceToGroupDefinition("1234", "louzer");
            // nosuchuser is expected to be left out, since only users the directory holds become
            // members.
            definition.AddResourceToGroupDefinition("1234", "nosuchuser");

            new ADUpdater(definition).SyncGroups();

            CollectionAssert.AreEquivalent(new string[] { "jsmith", "louzer" }, MembersOf(prefix + "1234"),
                "Group not created with the users the directory has");

            // A fresh definition without louzer, so the second sync has to remove a member and not
            // only add.
            definition = new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenMode, prefix, "Users", LDAPPATH);
            definition.AddResourceToGroupDefinition("1234", "jsmith");

            new ADUpdater(definition).SyncGroups();

            CollectionAssert.AreEquivalent(new string[] { "jsmith" }, MembersOf(prefix + "1234"),
                "Member missing from the definition not removed");
        }

        [Test]
        public void TestSyncExtendedGroups()
        {
            GroupDefinition definition = new GroupDefinition(GroupDefinitionMode.PrefixExtendedGroupMode, prefix, "Users", LDAPPATH);
            // In extended mode each resource gets a child group named prefix, group token and
            // sub-group token, nested in a parent named prefix plus sub-group token.
            definition.AddResourceToGroupDefinition("1234", "jsmith", "Dev");
            definition.AddResourceToGroupDefinition("5678", "louzer", "Dev");

            new ADUpdater(definition).SyncGroups();

            CollectionAssert.AreEquivalent(new string[] { prefix + "1234Dev", prefix + "5678Dev" }, MembersOf(prefix + "Dev"),
                "Child groups not created in the parent group");
            CollectionAssert.AreEquivalent(new string[] { "jsmith" }, MembersOf(prefix + "1234Dev"), "Child group 1234 members");
            CollectionAssert.AreEquivalent(new string[] { "louzer" }, MembersOf(prefix + "5678Dev"), "Child group 5678 members");

            // The same definition is extended and synced again, so the parent group already exists
            // on this run.
            definition.AddResourceToGroupDefinition("9012", "joecool", "Dev");

            new ADUpdater(definition).SyncGroups();

            CollectionAssert.AreEquivalent(new string[] { prefix + "1234Dev", prefix + "5678Dev", prefix + "9012Dev" },
                MembersOf(prefix + "Dev"), "New child group not added to the existing parent group");
            CollectionAssert.AreEquivalent(new string[] { "joecool" }, MembersOf(prefix + "9012Dev"), "Child group 9012 members");
        }

        /* the common names of the group's members, as the directory holds them */
        private List<string> MembersOf(string groupName)
        {
            List<string> members = new List<string>();
            DirectoryEntry group = new DirectoryEntry(string.Format(GROUPPATH, groupName));
            foreach (string member in group.Properties["member"])
            {
                // Each value is a distinguished name; for "CN=jsmith,CN=Users,DC=VelneRia,DC=com"
                // the first comma is at index 9, so Substring(3, 6) gives "jsmith".
                members.Add(member.Substring(3, member.IndexOf(',') - 3));
            }
            return members;
        }
    }
}
