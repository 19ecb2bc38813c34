/*
 * Pushes a GroupDefinition into Active Directory: SyncGroups picks the flat path or the
 * parent-child path from the definition's mode. Each path creates missing groups under the
 * configured container, then makes each group's member attribute match its Resources. Lookups go
 * through GetDirectoryEntry, which searches from the definition's Path with an escaped LDAP
 * filter. Members are stored as distinguished names, made by cutting the definition's PrefixLength
 * characters off an entry's ADsPath and rebuilt by prepending PathPrefix when read back.
 * Membership edits reach the directory only when CommitChanges runs on the group entry, after
 * removals and additions.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
namespace VelneRia.ADGroupManager
{
    public class ADUpdater
    {
        private const string MEMBERPROPERTY = "member";
        private const string USERIDPROPERTY = "sAMAccountName";
        private const string COMMONNAMEPROPERTY = "cn";

        private const string USEROBJECTCLASSTYPE = "user";
        private const string GROUPOBJECTCLASSTYPE = "group";
        private const string CONTAINERSCHEMAOBJECT = "container";

        private const string DESCRIPTIONPROPERTY = "description";
        private const string GROUPTYPEPROPERTY = "groupType";

        /// <summary>
        /// Mode, groups, path and container are read from this object on every call, so changes
        /// made to it between calls are seen by the next sync.
        /// </summary>
        private GroupDefinition definition;

        public ADUpdater(GroupDefinition groupDefinition)
        {
            definition = groupDefinition;
        }


        public void SyncGroups()
        {
            // Every mode other than PrefixExtendedGroupMode, None included, takes the flat path,
            // which ignores ChildGroups.
            if (definition.Mode == GroupDefinitionMode.PrefixExtendedGroupMode)
                SyncExtendedListGroups();
            else
                SyncFlatListGroups();
        }

        private void SyncFlatListGroups()
        {
            foreach (Group definitionGroup in definition.Groups)
            {
                // A new group is already committed inside CreateNewADGroup before it is fetched
                // again by name below.
                if (!DoesGroupExistInAD(definitionGroup.GroupName))
                {
                    CreateNewADGroup(definitionGroup.GroupName);
                }

                DirectoryEntry directoryEntryGroup = GetGroup(definitionGroup.GroupName);

                // Removal runs before addition, and both edit the same entry's member values,
                // which are written only at CommitChanges.
                this.RemoveMissingPeopleFromADGroup(directoryEntryGroup, definitionGroup);
                this.AddResourcesToADGroup(directoryEntryGroup, definitionGroup);

                directoryEntryGroup.CommitChanges();
            }
        }

        private void SyncExtendedListGroups()
        {
            foreach (Group definitionGroup in definition.Groups)
            {
                DirectoryEntry directoryEntryGroup;
                DirectoryEntry directoryEntryChildGroup;
                string pathToChildGroup;
                if (!DoesGroupExistInAD(definitionGroup.GroupName))
                {
                    // Parent missing: it is created together with every child, and each child's DN
                    // is added to the parent's members before one commit.
                    directoryEntryGroup = CreateNewADGroup(definitionGroup.GroupName);
                    foreach (Group childGroup in definitionGroup.ChildGroups)
                    {
                        directoryEntryChildGroup = CreateNewADGroup(childGroup.GroupName);
                        pathToChildGroup = directoryEntryChildGroup.Path.Remove(0, definition.PrefixLength);

                        directoryEntryGroup.Properties[MEMBERPROPERTY].Add(pathToChildGroup);
                    }
                    directoryEntryGroup.CommitChanges();
                }
                else
                {
                    // Parent present: only children absent from the directory are created and
                    // added to it; a child that already exists is not linked to the parent again.
                    foreach (Group childGroup in definitionGroup.ChildGroups)
                    {
                        directoryEntryGroup = GetGroup(definitionGroup.GroupName);
                        if (!DoesGroupExistInAD(childGroup.GroupName))
                        {
                            directoryEntryChildGroup = CreateNewADGroup(childGroup.GroupName);
                            pathToChildGroup = directoryEntryChildGroup.Path.Remove(0, definition.PrefixLength);

                            directoryEntryGroup.Properties[MEMBERPROPERTY].Add(pathToChildGroup);
                            directoryEntryGroup.CommitChanges();
                        }
                    }
                }

                // The second pass syncs users into each child group; the parent's own Resources
                // are not applied here, only its children's.
                foreach (Group childGroup in definitionGroup.ChildGroups)
                {
                    directoryEntryGroup = GetGroup(childGroup.GroupName);
                    this.RemoveMissingPeopleFromADGroup(directoryEntryGroup, childGroup);
                    this.AddResourcesToADGroup(directoryEntryGroup, childGroup);
                    directoryEntryGroup.CommitChanges();
                }
            }
        }

        private void AddResourcesToADGroup(DirectoryEntry directoryEntryGroup, Group definitionGroup)
        {
            // Users not found by sAMAccountName are skipped without error, and a user already
            // listed is not added twice.
            foreach (Resource resource in definitionGroup.Resources)
            {
                if (DoesUserExistInAD(resource.UserId))
                {
                    DirectoryEntry userDirectoryEntry = GetUser(resource.UserId);
                    string userPath = userDirectoryEntry.Path.Remove(0, definition.PrefixLength);
                    if (!DoesADGroupContainUser(directoryEntryGroup, userPath))
                        directoryEntryGroup.Properties[MEMBERPROPERTY].Add(userPath);
                }
            }
        }

        private bool DoesADGroupContainUser(DirectoryEntry directoryEntryGroup, string userPath)
        {
            bool result = false;
            // Plain string equality, so a DN that differs from the stored value only in letter
            // case counts as absent.
            foreach (string userBeingChecked in directoryEntryGroup.Properties[MEMBERPROPERTY])
            {
                if (userBeingChecked == userPath)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private void RemoveMissingPeopleFromADGroup(DirectoryEntry directoryEntryGroup, Group definitionGroup)
        {
            // Deletions are gathered into this list and applied after the loop, so the member
            // collection is not altered while it is being enumerated.
            List<string> membersToBeDeleted = new List<string>();
            // Each member DN is rebound with PathPrefix and kept only when its sAMAccountName
            // matches a Resource, compared by userId through Resource.Equals.
            foreach (string userPath in directoryEntryGroup.Properties[MEMBERPROPERTY])
            {
                DirectoryEntry userDirEntry = new DirectoryEntry(definition.PathPrefix + userPath);
                if (!definitionGroup.Resources.Contains(new Resource(userDirEntry.Properties[USERIDPROPERTY].Value.ToString())))
                    membersToBeDeleted.Add(userPath);
            }

            /* remove the ldap path from the members collection of the ad group */
            foreach (string memberToBeDeleted in membersToBeDeleted)
            {
                directoryEntryGroup.Properties[MEMBERPROPERTY].Remove(memberToBeDeleted);
            }
        }

        private DirectoryEntry CreateNewADGroup(string groupName)
        {
            DirectoryEntry de = CreateDirectoryEntry();

            // The container is looked up as a direct cn= child of the root Path, Users by default;
            // if the found entry's schema class is not container, no group is created and null is
            // returned.
            DirectoryEntry container = de.Children.Find("cn=" + definition.ContainerName);
            if (container.SchemaClassName == CONTAINERSCHEMAOBJECT)
            {
                DirectoryEntry newGroup = container.Children.Add("cn=" + groupName, GROUPOBJECTCLASSTYPE);
                newGroup.Properties["objectClass"].Add(GROUPOBJECTCLASSTYPE);
                newGroup.Properties[USERIDPROPERTY].Add(groupName);
                newGroup.Properties[DESCRIPTIONPROPERTY].Add("Created for Testing");
                // Only the DomainLocalGroup bit is set, written as the decimal string 4;
                // SecurityGroup is not combined in.
                int groupType = (int)ADGroupType.DomainLocalGroup;
                newGroup.Properties[GROUPTYPEPROPERTY].Value = groupType.ToString();
                // Committed here so the group exists in the directory before callers fetch it or
                // reference its path.
                newGroup.CommitChanges();

                return newGroup;
            }
            else
                return null;
        }

        private DirectoryEntry CreateDirectoryEntry()
        {
            // Every search and the container lookup start from the definition's Path and bind with
            // Secure authentication.
            return new DirectoryEntry { Path = definition.Path, AuthenticationType = AuthenticationTypes.Secure };
        }

        private DirectoryEntry GetDirectoryEntry(string objectClassType, string searchCriteria, string filter)
        {
            DirectoryEntry directoryEntry = CreateDirectoryEntry();
            DirectorySearcher searcher = new DirectorySearcher();
            searcher.SearchRoot = directoryEntry;
            // For a group named Sales the filter reads (&(objectClass=group)(cn=Sales)); only the
            // value is escaped, since the class and attribute names come from constants.
            searcher.Filter = "(&(objectClass=" + objectClassType + ")(" + searchCriteria + "=" + EscapeFilterValue(filter) + "))";

            // FindOne gives the first match or null, and callers treat null as the object not
            // existing.
            SearchResult result = searcher.FindOne();
            if (result != null)
            {
                return result.GetDirectoryEntry();
            }
            else
            {
                return null;
            }
        }

        private static string EscapeFilterValue(string value)
        {
            // Null and empty values are returned as they are.
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder escaped = new StringBuilder();
            foreach (char character in value)
            {
                // Each LDAP filter special character becomes a backslash followed by its two-digit
                // hex code, so a(b turns into a\28b; other characters pass through.
                switch (character)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(character); break;
                }
            }
            return escaped.ToString();
        }

        private DirectoryEntry GetGroup(string groupName)
        {
            // Groups are matched on cn, while CreateNewADGroup sets both cn and sAMAccountName to
            // the same name.
            return GetDirectoryEntry(GROUPOBJECTCLASSTYPE, COMMONNAMEPROPERTY, groupName);
        }

        private bool DoesGroupExistInAD(string groupName)
        {
            DirectoryEntry directoryEntryGroup = GetGroup(groupName);
            return directoryEntryGroup != null;
        }

        private DirectoryEntry GetUser(string userId)
        {
            // Users are matched on sAMAccountName, the same value a Resource holds as UserId.
            return GetDirectoryEntry(USEROBJECTCLASSTYPE, USERIDPROPERTY, userId);
        }

        private bool DoesUserExistInAD(string userId)
        {
            return GetUser(userId) != null;
        }
    }
}
