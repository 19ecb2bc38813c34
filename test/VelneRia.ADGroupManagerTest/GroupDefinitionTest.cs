/*
 * Tests how GroupDefinition turns a group-name prefix, a project token and an optional sub-group
 * token into named groups, and how each of the three GroupDefinitionMode values accepts or rejects
 * calls to AddResourceToGroupDefinition. Each test builds its own definition, adds resources, then
 * looks groups up by full name with GetGroup and checks GroupsInDefinition, member resources and
 * child groups. Calls that a mode refuses are expected to throw PolicyException. A last test
 * checks that PrefixLength marks where the part of Path after the LDAP scheme and optional
 * host:port begins, both from constructors and after setting Path.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using VelneRia.ADGroupManager;
using System.Security.Policy;

namespace VelneRia.ADGroupManagerTest
{
    [TestFixture]
    public class GroupDefinitionTest
    {
        /// <summary>
        /// Reassigned at the start of every test, so no groups carry over from one test to the
        /// next.
        /// </summary>
        GroupDefinition testDefinition;
        /// <summary>
        /// Reset to "1234" before each test; only the exception tests read it.
        /// </summary>
        string projectNum;

        [SetUp]
        public void Setup() 
        {
            projectNum = "1234";
        }

        /// <summary>
        /// In PrefixGroupTokenMode a third argument to AddResourceToGroupDefinition is expected to
        /// throw PolicyException.
        /// </summary>
        [Test]
        [ExpectedException(typeof(PolicyException))]
        public void AddResourceThrowsExceptionWithPrefixGroupTokenMode()
        {
            testDefinition =
                new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenMode, "TestApp", "SomePath");

            testDefinition.AddResourceToGroupDefinition(projectNum, "louzer", "ProjLoser");
        }

        /// <summary>
        /// PrefixGroupTokenSubGroupTokenMode is expected to throw PolicyException when the
        /// two-argument form omits the sub-group token.
        /// </summary>
        [Test]
        [ExpectedException(typeof(PolicyException))]
        public void AddResourceThrowsExceptionWithPrefixGroupTokenSubGroupTokenMode()
        {
            testDefinition =
                new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenSubGroupTokenMode, "TestApp", "SomePath");

            testDefinition.AddResourceToGroupDefinition(projectNum, "louzer");
        }
        
        /// <summary>
        /// PrefixExtendedGroupMode also needs the sub-group token, so the two-argument form is
        /// expected to throw PolicyException.
        /// </summary>
        [Test]
        [ExpectedException(typeof(PolicyException))]
        public void AddResourceThrowsExceptionWithPrefixExtendedGroupMode()
        {
            testDefinition =
                new GroupDefinition(GroupDefinitionMode.PrefixExtendedGroupMode, "TestApp", "SomePath");

            testDefinition.AddResourceToGroupDefinition(projectNum, "louzer");
        }

        /// <summary>
        /// The two-argument form in PrefixGroupTokenMode is expected to throw PolicyException for a
        /// resource id that carries a backslash-separated domain part.
        /// </summary>
        [Test]
        [ExpectedException(typeof(PolicyException))]
        public void AddResourcePGMThrowsExceptionWithInvalidUserId()
        {
            testDefinition = new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenMode, "TestApp", "SomePath");
            // The escaped literal here and the verbatim literal in the next test hold the same
            // text with a single backslash.
            testDefinition.AddResourceToGroupDefinition(projectNum, "CORPDOM-NT\\jsmith");
        }
        /// <summary>
        /// The three-argument form with a domain-qualified id is expected to throw PolicyException
        /// as well.
        /// </summary>
        [Test]
        [ExpectedException(typeof(PolicyException))]
        public void AddResourceThrowsExceptionWithInvalidUserId()
        {
            testDefinition = new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenMode, "TestApp", "SomePath");
            testDefinition.AddResourceToGroupDefinition(projectNum, @"CORPDOM-NT\jsmith", "role");
        }

        /// <summary>
        /// The group name is prefix plus project token, so "TestApp" and "1234" give "TestApp1234".
        /// A second resource with the same token joins that group, leaving one group with two
        /// resources, while token "5678" creates a second group.
        /// </summary>
        [Test]
        public void TestAddResourceViaPrefixGroupTokenMode()
        {
            testDefinition =
                new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenMode, "TestApp", "SomePath");

            // A new definition starts with no groups.
            Assert.AreEqual(0, testDefinition.GroupsInDefinition, "Not initialized correctly");

            testDefinition.AddResourceToGroupDefinition("1234", @"jsmith");

            List<Group> groups = testDefinition.GetGroup("TestApp1234");

            Assert.AreEqual(1, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            // GetGroup returns a list, so a count of one shows the name lookup found no duplicate
            // groups.
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestApp1234", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(1, groups[0].Resources.Count, "Group not created correctly - Resource count incorrect");
            // The lookup uses a new Resource built from the same id, so it passes only if
            // Resources treats resources with equal ids as equal.
            Assert.IsTrue(groups[0].Resources.Contains(new Resource(@"jsmith")), "Group not created correctly - Resource doesn't exist");

            testDefinition.AddResourceToGroupDefinition("1234", "louzer");

            groups = testDefinition.GetGroup("TestApp1234");

            Assert.AreEqual(1, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestApp1234", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(2, groups[0].Resources.Count, "Group not created correctly - Resource count incorrect");
            Assert.IsTrue(groups[0].Resources.Contains(new Resource(@"jsmith")), "Group not created correctly - Resource doesn't exist");
            Assert.IsTrue(groups[0].Resources.Contains(new Resource("louzer")), "Group not created correctly - Resource doesn't exist");

            // The same resource under a different project token makes a separate group rather than
            // moving the resource, so the group count rises from 1 to 2.
            testDefinition.AddResourceToGroupDefinition("5678", @"jsmith");

            Assert.AreEqual(2, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
        }

        /// <summary>
        /// The group name is prefix, project token and sub-group token joined: "TestApp" + "1234" +
        /// "CoolGuy" gives "TestApp1234CoolGuy". A group is reused only when both tokens match, so
        /// the count goes 1, 1, 2, 3 as the tokens change.
        /// </summary>
        [Test]
        public void TestAddResourceViaPrefixGroupTokenSubGroupTokenMode()
        {
            testDefinition =
                new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenSubGroupTokenMode, "TestApp", "SomePath");

            Assert.AreEqual(0, testDefinition.GroupsInDefinition, "Not initialized correctly");

            testDefinition.AddResourceToGroupDefinition("1234", @"jsmith", "CoolGuy");

            List<Group> groups = testDefinition.GetGroup("TestApp1234CoolGuy");

            Assert.AreEqual(1, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestApp1234CoolGuy", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(1, groups[0].Resources.Count, "Group not created correctly - Resource count incorrect");
            Assert.IsTrue(groups[0].Resources.Contains(new Resource(@"jsmith")), "Group not created correctly - Resource doesn't exist");

            testDefinition.AddResourceToGroupDefinition("1234", "joecool", "CoolGuy");

            groups = testDefinition.GetGroup("TestApp1234CoolGuy");

            Assert.AreEqual(1, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestApp1234CoolGuy", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(2, groups[0].Resources.Count, "Group not created correctly - Resource count incorrect");
            Assert.IsTrue(groups[0].Resources.Contains(new Resource(@"jsmith")), "Group not created correctly - Resource doesn't exist");
            Assert.IsTrue(groups[0].Resources.Contains(new Resource("joecool")), "Group not created correctly - Resource doesn't exist");

            // Same project with a new sub-group token "Goober" produces a second group,
            // "TestApp1234Goober".
            testDefinition.AddResourceToGroupDefinition("1234", "louzer", "Goober");

            groups = testDefinition.GetGroup("TestApp1234Goober");

            Assert.AreEqual(2, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestApp1234Goober", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(1, groups[0].Resources.Count, "Group not created correctly - Resource count incorrect");
            Assert.IsTrue(groups[0].Resources.Contains(new Resource("louzer")), "Group not created correctly - Resource doesn't exist");

            // Same sub-group token under project "5678" gives a third group, because the project
            // token is part of the name.
            testDefinition.AddResourceToGroupDefinition("5678", @"jsmith", "CoolGuy");

            groups = testDefinition.GetGroup("TestApp5678CoolGuy");

            Assert.AreEqual(3, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestApp5678CoolGuy", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(1, groups[0].Resources.Count, "Group not created correctly - Resource count incorrect");
            Assert.IsTrue(groups[0].Resources.Contains(new Resource(@"jsmith")), "Group not created correctly - Resource doesn't exist");
        }

        /// <summary>
        /// Here the top-level group is prefix plus sub-group token ("TestAppCoolGuy"), and each
        /// project gets a child group named prefix, project and sub-group ("TestApp1234CoolGuy")
        /// that holds the resource. GroupsInDefinition counts only top-level groups.
        /// </summary>
        [Test]
        public void TestAddResourceViaPrefixExtendedGroupMode()
        {
            testDefinition =
                new GroupDefinition(GroupDefinitionMode.PrefixExtendedGroupMode, "TestApp", "SomePath");

            Assert.AreEqual(0, testDefinition.GroupsInDefinition, "Not initialized correctly");

            testDefinition.AddResourceToGroupDefinition("1234", "jsmith", "CoolGuy");

            List<Group> groups = testDefinition.GetGroup("TestAppCoolGuy");

            Assert.AreEqual(1, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestAppCoolGuy", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(1, groups[0].ChildGroups.Count, "Child group doesn't exist");
            // Containment is checked with a new Group of the same name, so it passes only if
            // ChildGroups treats groups with equal names as equal.
            Assert.IsTrue(groups[0].ChildGroups.Contains(new Group("TestApp1234CoolGuy")), "Group not created correctly - Child group doesn't exist");
            Assert.AreEqual(1, groups[0].ChildGroups[0].Resources.Count, "Child Group not created correctly - Resource count incorrect");
            Assert.IsTrue(groups[0].ChildGroups[0].Resources.Contains(new Resource("jsmith")),
                "Child Group not created correctly - Resource doesn't exist");

            // A second project under the same sub-group token adds a child ("TestApp5678CoolGuy")
            // to the existing top-level group, so the top-level count stays 1 and the child count
            // becomes 2.
            testDefinition.AddResourceToGroupDefinition("5678", "jsmith", "CoolGuy");

            groups = testDefinition.GetGroup("TestAppCoolGuy");

            Assert.AreEqual(1, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestAppCoolGuy", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(2, groups[0].ChildGroups.Count, "Child group doesn't exist");
            Assert.IsTrue(groups[0].ChildGroups.Contains(new Group("TestApp5678CoolGuy")), "Group not created correctly - Child group doesn't exist");
            // The same resource id sits in two child groups and TotalResourcesInDefinition reports
            // 2, so it counts once per group membership, not once per distinct id.
            Assert.AreEqual(2, testDefinition.TotalResourcesInDefinition, "Resource not added correctly");

            // A new sub-group token creates a second top-level group, "TestAppGoober", with its
            // own single child "TestApp1234Goober".
            testDefinition.AddResourceToGroupDefinition("1234", "louzer", "Goober");

            groups = testDefinition.GetGroup("TestAppGoober");

            Assert.AreEqual(2, testDefinition.GroupsInDefinition, "Group not created correctly - Wrong number of groups");
            Assert.AreEqual(1, groups.Count, "Group not created correctly - duplicates?");
            Assert.AreEqual("TestAppGoober", groups[0].ToString(), "Group not created correctly");
            Assert.AreEqual(1, groups[0].ChildGroups.Count, "Child group doesn't exist");
            Assert.IsTrue(groups[0].ChildGroups.Contains(new Group("TestApp1234Goober")), "Group not created correctly - Child group doesn't exist");
            Assert.AreEqual(1, groups[0].ChildGroups[0].Resources.Count, "Child Group not created correctly - Resource count incorrect");
            Assert.IsTrue(groups[0].ChildGroups[0].Resources.Contains(new Resource("louzer")),
                "Child Group not created correctly - Resource doesn't exist");

        }

        [Test]
        public void TestPathPrefix()
        {
            // The two-argument constructor supplies a default Path whose part after the prefix is
            // the domain-component pair asserted below.
            testDefinition = new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenMode, "TestApp");

            Assert.AreEqual(@"DC=VelneRia,DC=com", testDefinition.Path.Remove(0, testDefinition.PrefixLength),
                "AD path not initialized correctly");

            // Setting Path recomputes PrefixLength, here past the host and port.
            testDefinition.Path = "LDAP://localhost:389/DC=fabrikam,DC=com";
            Assert.AreEqual(@"DC=fabrikam,DC=com", testDefinition.Path.Remove(0, testDefinition.PrefixLength),
                "ADAM prefix not calculated correctly");

            testDefinition.Path = "LDAP://DC=VelneRia,DC=com";
            Assert.AreEqual(@"DC=VelneRia,DC=com", testDefinition.Path.Remove(0, testDefinition.PrefixLength),
                "AD prefix not calculated correctly");

            // Lowercase "dc=" components are stripped to the same point, so finding the prefix
            // does not depend on letter case.
            testDefinition.Path = "LDAP://localhost:389/dc=fabrikam,dc=com";
            Assert.AreEqual(@"dc=fabrikam,dc=com", testDefinition.Path.Remove(0, testDefinition.PrefixLength),
                "Lowercase prefix not calculated correctly");

            // A path with no domain components still yields PrefixLength 7, leaving "O=fabrikam".
            testDefinition.Path = "LDAP://O=fabrikam";
            Assert.AreEqual(@"O=fabrikam", testDefinition.Path.Remove(0, testDefinition.PrefixLength),
                "Prefix without domain components not calculated correctly");

            // A path passed as the fourth constructor argument gets the same prefix handling as
            // one set through the Path setter.
            testDefinition = new GroupDefinition(GroupDefinitionMode.PrefixGroupTokenMode, "TestApp", "Users", "LDAP://localhost:389/DC=fabrikam,DC=com");
            Assert.AreEqual(@"DC=fabrikam,DC=com", testDefinition.Path.Remove(0, testDefinition.PrefixLength),
                "AD path not initialized correctly");
        }
    }
}
