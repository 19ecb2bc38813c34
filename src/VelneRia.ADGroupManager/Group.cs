/*
 * Holds one named group for a definition: its member Resources and, in extended mode, a list of
 * child Groups. Adds and removes go through Contains checks that rely on the overridden Equals, so
 * names and userIds stay unique within each list, and each method reports with its bool whether
 * anything changed.
 */
using System.Collections.Generic;

namespace VelneRia.ADGroupManager
{
    public class Group
    {
        private string groupName;

        private List<Group> childGroups;
        private List<Resource> resources;


        internal string GroupName { get { return groupName; } set { groupName = value; } }

        public List<Group> ChildGroups { get { return childGroups; } }
        public List<Resource> Resources { get { return resources; } }

        internal Group()
        {
            childGroups = new List<Group>();
            resources = new List<Resource>();
        }

        public Group(string group)
            : this()
        {
            groupName = group;
        }

        public bool AddGroupToChildGroups(Group childGroup)
        {
            bool result = false;
            // Returns false without adding when a child with the same name is already present.
            if (!DoesGroupExistInChildGroupList(childGroup))
            {
                childGroups.Add(childGroup);
                result = true;
            }
            
            return result;
        }

        public bool RemoveGroupFromChildGroups(Group childGroup)
        {
            bool result = false;
            if (this.DoesGroupExistInChildGroupList(childGroup))
            {
                childGroups.Remove(childGroup);
                result = true;
            }
            
            return result;
        }

        internal bool DoesGroupExistInChildGroupList(Group childGroup)
        {
            return childGroups.Contains(childGroup);
        }

        public bool AddResource(Resource resource)
        {
            bool result = false;
            if (!DoesResourceExistInList(resource))
            {
                resources.Add(resource);
                result = true;
            }

            return result;
        }

        public bool RemoveResource(Resource resource)
        {
            bool result = false;
            if (DoesResourceExistInList(resource))
            {
                resources.Remove(resource);
                result = true;
            }

            return result;
        }

        internal bool DoesResourceExistInList(Resource resource)
        {
            return resources.Contains(resource);
        }

        public override string ToString()
        {
            return groupName;
        }

        /// <summary>
        /// Equality is by name alone, so two Groups with different members but the same name
        /// compare equal; GetHashCode follows the same field.
        /// </summary>
        public override bool Equals(object obj)
        {
            return groupName == ((Group)obj).groupName;
        }

        public override int GetHashCode()
        {
            return groupName.GetHashCode();
        }
    }

    /// <summary>
    /// Chooses how GroupDefinition builds group names from the prefix and tokens, and whether
    /// ADUpdater syncs flat groups or parent groups with children; None is the default and is
    /// rejected when adding resources.
    /// </summary>
    public enum GroupDefinitionMode
    {
        PrefixGroupTokenMode,
        PrefixGroupTokenSubGroupTokenMode,
        PrefixExtendedGroupMode,
        None
    }
}
