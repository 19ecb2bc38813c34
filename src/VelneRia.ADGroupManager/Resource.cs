/*
 * Wraps one user account id as a member of a Group, with equality and hashing by that id so that
 * lists of resources can detect duplicates.
 */
namespace VelneRia.ADGroupManager
{
    public class Resource
    {
        private string userId;

        internal string UserId { get { return userId; } set { userId = value; } }

        internal Resource()
        {

        }

        public Resource(string user)
            : this()
        {
            userId = user;
        }

        public override string ToString()
        {
            return userId;
        }

        public override bool Equals(object obj)
        {
            return userId == ((Resource)obj).userId;
        }

        public override int GetHashCode()
        {
            return userId.GetHashCode();
        }
    }
}
