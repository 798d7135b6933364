/*
 * Holds login details and a sender name; the only constructor takes all four values, so each field
 * is set at creation.
 */
namespace QuanoRia
{
    public class User
    {
        public string UUID { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }

        public string SenderName { get; set; }

        public User(string name, string password, string uuid, string senderName)
        {
            Name = name;
            Password = password;
            UUID = uuid;
            SenderName = senderName;
        }
    }
}
