/*
 * Stand-in for the users routes and types of the Dropbox.Api package (namespace Dropbox.Api.Users), which is not
 * served here: only what Clouds/Dropbox/DropboxDriver.cs reads, from the Dropbox API v2 route users/get_current_account.
 */
using System.Threading.Tasks;

namespace Dropbox.Api.Users
{
    public class UsersRoutes
    {
        private readonly DropboxClient _client;

        internal UsersRoutes(DropboxClient client)
        {
            _client = client;
        }

        public async Task<FullAccount> GetCurrentAccountAsync()
        {
            var answer = await _client.RpcAsync("2/users/get_current_account", null);
            return new FullAccount(new Name((string) answer["name"]?["display_name"]), (string) answer["email"]);
        }
    }

    public class FullAccount
    {
        internal FullAccount(Name name, string email)
        {
            Name = name;
            Email = email;
        }

        public Name Name { get; }

        public string Email { get; }
    }

    public class Name
    {
        internal Name(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}
