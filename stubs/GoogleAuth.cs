// Stands in for Google sign-in, a sign-in service that can't be had here: a local user credential, no network. Google.Apis
// and Google.Apis.Auth are served, but Google.Apis.Sheets.v4 is not; this file holds only the few client types that the
// data source and the Sheets stand-in call.
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;

namespace Google
{
    public class GoogleApiException : Exception
    {
        public GoogleApiException(string serviceName, string message) : base(message)
        {
        }

        public HttpStatusCode HttpStatusCode { get; set; }
    }
}

namespace Google.Apis.Util
{
    public class Repeatable<T> : List<T>
    {
        public Repeatable(IEnumerable<T> values) : base(values)
        {
        }
    }
}

namespace Google.Apis.Util.Store
{
    // Nothing is stored: the local credential needs no token.
    public class FileDataStore
    {
        public FileDataStore(string folder, bool fullPath = false)
        {
        }

        public Task ClearAsync()
        {
            return Task.CompletedTask;
        }
    }
}

namespace Google.Apis.Services
{
    public class BaseClientService
    {
        public class Initializer
        {
            public UserCredential HttpClientInitializer { get; set; }
            public string ApplicationName { get; set; }
        }
    }
}

namespace Google.Apis.Auth.OAuth2.Responses
{
    public class TokenResponseException : Exception
    {
    }
}

namespace Google.Apis.Auth.OAuth2
{
    public class ClientSecrets
    {
    }

    public class GoogleClientSecrets
    {
        public ClientSecrets Secrets { get; set; }

        public static Task<GoogleClientSecrets> FromStreamAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(new GoogleClientSecrets { Secrets = new ClientSecrets() });
        }
    }

    public class UserCredential
    {
        public string UserId { get; set; }

        public Task<bool> RevokeTokenAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }

    public static class GoogleWebAuthorizationBroker
    {
        public static Task<UserCredential> AuthorizeAsync(ClientSecrets clientSecrets, IEnumerable<string> scopes, string user, CancellationToken taskCancellationToken, FileDataStore dataStore = null)
        {
            return Task.FromResult(new UserCredential { UserId = user });
        }

        public static Task ReauthorizeAsync(UserCredential userCredential, CancellationToken taskCancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
