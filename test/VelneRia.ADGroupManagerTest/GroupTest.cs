/*
 * Tests Group's two collections, ChildGroups and Resources. Each starts non-null and empty, adding
 * the same item twice keeps one copy, removing one of two items leaves the other, and removing an
 * absent item returns false. Setup builds fresh child groups and resources before every test, and
 * each test makes its own parent, so no membership carries over.
 */
using System;
using NUnit.Framework;
using VelneRia.ADGroupManager;
using System.Security.Policy;

namespace VelneRia.ADGroupManagerTest
{
    [TestFixture]
    public class GroupTest
    {
        /// <summary>
        /// Assigned anew inside every test rather than in Setup.
        /// </summary>
        Group parentGroup;
        Group childGroup1;
        Group childGroup2;
        Resource resource1;
        Resource resource2;

        [SetUp]
        public void Setup()
        {
            // Recreated before each test, so one test's adds and removes never affect another.
            childGroup1 = new Group("child1");
            childGroup2 = new Group("child2");
            resource1 = new Resource("user1");
            resource2 = new Resource("user2");
        }

        [Test]
        public void TestAddRemoveChildGroup()
        {
            parentGroup = new Group("parent");

            Assert.IsNotNull(parentGroup.ChildGroups, "ChildGroups not initialized properly");
            Assert.IsEmpty(parentGroup.ChildGroups, "ChildGroups not initialized properly");

            // Two different children go in, giving the two-item list that the removal step below
            // needs.
            parentGroup.AddGroupToChildGroups(childGroup1);
            parentGroup.AddGroupToChildGroups(childGroup2);

            Assert.Contains(childGroup1, parentGroup.ChildGroups, "Group 1 Not Added correctly");
            Assert.Contains(childGroup2, parentGroup.ChildGroups, "Group 2 Not Added correctly");

            parentGroup.RemoveGroupFromChildGroups(childGroup1);

            Assert.Contains(childGroup2, parentGroup.ChildGroups, "Group 2 removed incorrectly");
            // After one of two children is removed, exactly one remains.
            Assert.AreEqual(1, parentGroup.ChildGroups.Count, "Group 1 not removed correctly");
        }

        [Test]
        public void TestCannotAddDuplicateGroup()
        {
            parentGroup = new Group("parent");

            Assert.IsNotNull(parentGroup.ChildGroups, "ChildGroups not initialized properly");
            Assert.IsEmpty(parentGroup.ChildGroups, "ChildGroups not initialized properly");

            parentGroup.AddGroupToChildGroups(childGroup1);
            // The second add of the same instance is ignored, so the count stays 1.
            parentGroup.AddGroupToChildGroups(childGroup1);

            Assert.Contains(childGroup1, parentGroup.ChildGroups, "Group 1 Not Added correctly");
            Assert.AreEqual(1, parentGroup.ChildGroups.Count, "Group 1 Not Added correctly");
        }

        [Test]
        public void TestCannotRemoveNotContainedGroup()
        {
            parentGroup = new Group("parent");

            Assert.IsNotNull(parentGroup.ChildGroups, "ChildGroups not initialized properly");
            Assert.IsEmpty(parentGroup.ChildGroups, "ChildGroups not initialized properly");

            // Removing from an empty collection returns false instead of throwing.
            bool status = parentGroup.RemoveGroupFromChildGroups(childGroup1);

            Assert.IsFalse(status, "ChildGroup removed when it was not contained.");
        }

        [Test]
        public void TestAddRemoveResource()
        {
            parentGroup = new Group("parent");

            Assert.IsNotNull(parentGroup.Resources, "Resources not initialized properly");
            Assert.IsEmpty(parentGroup.Resources, "Resources not initialized properly");

            parentGroup.AddResource(resource1);
            // Two different resources go in, giving the two-item list that the removal step below
            // needs.
            parentGroup.AddResource(resource2);

            Assert.Contains(resource1, parentGroup.Resources, "Resource 1 Not Added correctly");
            Assert.Contains(resource2, parentGroup.Resources, "Resource 2 Not Added correctly");

            parentGroup.RemoveResource(resource1);

            Assert.Contains(resource2, parentGroup.Resources, "Resource 2 removed incorrectly");
            // After one of two resources is removed, exactly one remains.
            Assert.AreEqual(1, parentGroup.Resources.Count, "Resource 1 not removed correctly");
        }

        [Test]
        public void TestCannotAddDuplicateResource()
        {
            parentGroup = new Group("parent");

            Assert.IsNotNull(parentGroup.Resources, "Resources not initialized properly");
            Assert.IsEmpty(parentGroup.Resources, "Resources not initialized properly");

            parentGroup.AddResource(resource1);
            // Adding the same resource twice leaves one copy.
            parentGroup.AddResource(resource1);

            Assert.Contains(resource1, parentGroup.Resources, "Resource 1 Not Added correctly");
            Assert.AreEqual(1, parentGroup.Resources.Count, "Resource 1 Not Added correctly");
        }

        [Test]
        public void TestCannotRemoveNotContainedResource()
        {
            parentGroup = new Group("parent");

            Assert.IsNotNull(parentGroup.Resources, "Resources not initialized properly");
            Assert.IsEmpty(parentGroup.Resources, "Resources not initialized properly");

            // RemoveResource reports false when the resource was never added.
            bool status = parentGroup.RemoveResource(resource1);

            Assert.IsFalse(status, "Resource removed when it was not contained.");
        }
    }
}
