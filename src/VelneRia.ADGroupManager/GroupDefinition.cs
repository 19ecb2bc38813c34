/*
 * Collects which users belong to which groups before ADUpdater writes them to the directory. The
 * mode fixed at construction decides which AddResourceToGroupDefinition overload is allowed and
 * how group names are built from the prefix and tokens. Each add either finds the existing group
 * by name or creates and registers a new one. Path and ContainerName default to a fixed LDAP root
 * and Users, and PrefixLength and PathPrefix split Path into the ADsPath prefix and the DN that
 * ADUpdater uses for member values.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;

namespace VelneRia.ADGroupManager
{
    public class GroupDefinition
    {

        private const string DEFAULTCONTAINERNAME = "Users";
        private const string DEFAULTLDAPPATH = "LDAP://DC=VelneRia,DC=com";

        private string groupPrefix;
        private GroupDefinitionMode mode;
        private string path;
        private List<Group> groups;

        private string containerName;

        public string GroupPrefix { get { return groupPrefix; } set { groupPrefix = value; } }
        public string Path { get { return path; } set { path = value; } }
        public string ContainerName { get { return containerName; } set { containerName = value; } }
        public GroupDefinitionMode Mode { get { return mode; } }
        internal List<Group> Groups { get { return groups; } }

        public int PrefixLength
        {
            get
            {
                if (string.IsNullOrEmpty(Path))
                    return -1;
                else if (Path.IndexOf('=') < 0)
                    return Path.Length;
                else
                    return Path.LastIndexOf('/', Path.IndexOf('=')) + 1;
            }
        }

        internal string PathPrefix
        {
            get
            {
                // Needs a non-empty Path, since Remove rejects the -1 that PrefixLength returns
                // for an empty one.
                return Path.Remove(PrefixLength);
            }
        }

        public int GroupsInDefinition
        {
            get { return groups.Count; }
        }

        public int TotalResourcesInDefinition
        {
            get 
            {
                // Counts resources in each top-level group plus one level of children; a user in
                // several groups is counted once per group.
                int resourceCount = 0;
                foreach (Group group in groups)
                {
                    resourceCount += group.Resources.Count;
                    foreach (Group childGroup in group.ChildGroups)
                    {
                        resourceCount += childGroup.Resources.Count;
                    }
                }

                return resourceCount; 
            }
        }
        
        /// <summary>
        /// The public constructors all chain down here, so groups, container, path and mode start
        /// with defaults before any overrides are applied.
        /// </summary>
        private GroupDefinition()
        {
            groups = new List<Group>();
            containerName = DEFAULTCONTAINERNAME;
            path = DEFAULTLDAPPATH;
            mode = GroupDefinitionMode.None;
        }

        private GroupDefinition(GroupDefinitionMode groupDefinitionMode)
            : this()
        {
            mode = groupDefinitionMode;
        }

        public GroupDefinition(GroupDefinitionMode groupDefinitionMode, string prefix) 
            : this(groupDefinitionMode)
        {
            groupPrefix = prefix;
        }

        public GroupDefinition(GroupDefinitionMode groupDefinitionMode, string prefix, string ADContainerName)
            : this(groupDefinitionMode, prefix)
        {
            containerName = ADContainerName;
        }

        public GroupDefinition(GroupDefinitionMode groupDefinitionMode, string prefix, string ADContainerName, string LDAPPath)
            : this(groupDefinitionMode, prefix, ADContainerName)
        {
            path = LDAPPath;
        }

        public void AddResourceToGroupDefinition(string groupToken, string userId)
        {
            // The two-argument overload is allowed only in PrefixGroupTokenMode; any other mode
            // throws PolicyException before the userId is checked.
            if (mode != GroupDefinitionMode.PrefixGroupTokenMode)
                throw new PolicyException("You cannot execute this method with " + mode + ". You must have " + GroupDefinitionMode.PrefixGroupTokenMode + " to execute this overload.");

            // A userId containing a backslash is refused with PolicyException, so only names
            // without a domain part reach the groups.
            if (!userId.Contains("\\"))
                AddResourceViaPrefixGroupTokenMode(groupToken, userId);
            else
                throw new PolicyException("You cannot execute this method with an invalid userId format.");
        }

        public void AddResourceToGroupDefinition(string groupToken, string userId, string subGroupToken)
        {
            // Here the userId check comes first and the mode second; PrefixGroupTokenMode and None
            // both fall to the default branch and throw.
            if (!userId.Contains("\\"))
            {
                switch (mode)
                {
                    case GroupDefinitionMode.PrefixGroupTokenSubGroupTokenMode:
                        AddResourceViaPrefixGroupTokenSubGroupTokenMode(groupToken, userId, subGroupToken);
                        break;
                    case GroupDefinitionMode.PrefixExtendedGroupMode:
                        AddResourceViaPrefixExtendedGroupMode(groupToken, userId, subGroupToken);
                        break;
                    default:
                        throw new PolicyException("You cannot execute this method with " + mode + ". You must have a SubGroupToken (like a role) based mode to execute this overload.");
                }
            }
            else
                throw new PolicyException("You cannot execute this method with an invalid userId format.");
        }

        private void AddResourceViaPrefixGroupTokenMode(string groupToken, string userId)
        {
            string groupName = groupPrefix + groupToken;
            AddResourceToFlatGroup(groupName, userId);
        }

        private void AddResourceViaPrefixGroupTokenSubGroupTokenMode(string groupToken, string userId, string subGroupToken)
        {
            // Tokens are joined without separators: prefix P_, group Alpha and sub-group Dev give
            // P_AlphaDev.
            string groupName = groupPrefix + groupToken + subGroupToken;
            AddResourceToFlatGroup(groupName, userId);
        }

        private void AddResourceToFlatGroup(string groupName, string userId)
        {
            Group projectGroup = new Group(groupName);
            Resource currentResource = new Resource(userId);
            // Existence is tested by name through Group.Equals; an existing group gets the
            // resource, and its own duplicate check ignores a repeated userId.
            if (DoesGroupExistInCollection(projectGroup, groups))
            {
                Group foundGroup = groups.Find(tmp => tmp.GroupName == projectGroup.GroupName);
                foundGroup.AddResource(currentResource);
            }
            else
            {
                projectGroup.AddResource(currentResource);
                AddGroupToCollection(projectGroup);
            }
        }

        private void AddResourceViaPrefixExtendedGroupMode(string groupToken, string userId, string subGroupToken)
        {
            // With prefix P_, group Alpha and sub-group Dev, the parent is P_Dev and the child is
            // P_AlphaDev, so every group token that shares a sub-group lands under the same
            // parent.
            string parentGroupName = groupPrefix + subGroupToken;
            string childGroupName = groupPrefix + groupToken + subGroupToken;

            Group parentGroup = new Group(parentGroupName);
            Group childGroup = new Group(childGroupName);
            Resource currentResource = new Resource(userId);

            // Three cases: if parent and child both exist, the user joins the child; if the parent
            // exists but the child does not, a new child is attached; if neither exists, a new
            // parent with one new child is registered.
            if (DoesGroupExistInCollection(parentGroup, groups))
            {
                Group foundParentGroup = groups.Find(tmp => tmp.GroupName == parentGroup.GroupName);
                if (DoesGroupExistInCollection(childGroup, foundParentGroup.ChildGroups))
                {
                    Group foundChildGroup = foundParentGroup.ChildGroups.Find(tmp => tmp.GroupName == childGroup.GroupName);
                    foundChildGroup.AddResource(currentResource);
                }
                else
                {
                    childGroup.AddResource(currentResource);
                    foundParentGroup.AddGroupToChildGroups(childGroup);
                }
            }
            else
            {
                childGroup.AddResource(currentResource);
                parentGroup.AddGroupToChildGroups(childGroup);
                AddGroupToCollection(parentGroup);
            }
        }

        /// <summary>
        /// Returns a list, but AddGroupToCollection skips repeated names, so groups added through
        /// this class give at most one match.
        /// </summary>
        public List<Group> GetGroup(string groupName)
        {
            return groups.FindAll(tmp => tmp.GroupName == groupName);
        }

        private bool AddGroupToCollection(Group group)
        {
            bool result = false;
            if (!DoesGroupExistInCollection(group, groups))
            {
                groups.Add(group);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Contains uses Group.Equals, so the test is by name only.
        /// </summary>
        public static bool DoesGroupExistInCollection(Group childGroup, List<Group> list)
        {
            return list.Contains(childGroup);
        }
    }
}
