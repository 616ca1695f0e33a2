// Stand-in for Firebase Authentication (Firebase.Auth): no sign-in server; anonymous sign-in completes at once with a generated user id, and e-mail accounts live in memory for the run.
using System;
using System.Collections.Generic;

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        internal FirebaseUser(string userId, bool isAnonymous, string email)
        {
            UserId = userId;
            IsAnonymous = isAnonymous;
            Email = email;
        }

        public string UserId { get; private set; }
        public bool IsAnonymous { get; private set; }
        public string Email { get; private set; }
        public string DisplayName { get; private set; }

        public FirebaseTask UpdateEmailAsync(string email)
        {
            // Any non-empty text becomes the address in this stub, with no format check; the real
            // UpdateEmailAsync fails for a malformed address.
            if (string.IsNullOrEmpty(email))
            {
                return FirebaseTask.Failed(new ArgumentException("An e-mail address is required."));
            }
            Email = email;
            return FirebaseTask.Done();
        }

        internal static string NewUserId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public class Credential
    {
        internal Credential(string email, string password)
        {
            Email = email;
            Password = password;
        }

        internal string Email { get; private set; }
        internal string Password { get; private set; }
    }

    public static class EmailAuthProvider
    {
        public static Credential GetCredential(string email, string password)
        {
            return new Credential(email, password);
        }
    }

    public sealed class FirebaseAuth
    {
        private static readonly object s_lock = new object();
        private static FirebaseAuth s_defaultInstance;

        // E-mail accounts made during this run: e-mail -> (password, user).
        private readonly Dictionary<string, KeyValuePair<string, FirebaseUser>> m_emailAccounts =
            new Dictionary<string, KeyValuePair<string, FirebaseUser>>(StringComparer.OrdinalIgnoreCase);

        private FirebaseAuth()
        {
        }

        public static FirebaseAuth DefaultInstance
        {
            get
            {
                lock (s_lock)
                {
                    if (s_defaultInstance == null)
                    {
                        s_defaultInstance = new FirebaseAuth();
                    }
                    return s_defaultInstance;
                }
            }
        }

        /// <summary>Raised whenever the signed-in user changes (sign-in or sign-out).</summary>
        public event EventHandler StateChanged;

        public FirebaseUser CurrentUser { get; private set; }

        /// <summary>Keeps an anonymous user already signed in; otherwise makes one with a new id.</summary>
        public FirebaseTask<FirebaseUser> SignInAnonymouslyAsync()
        {
            if (CurrentUser == null || !CurrentUser.IsAnonymous)
            {
                SetCurrentUser(new FirebaseUser(FirebaseUser.NewUserId(), true, null));
            }
            return FirebaseTask<FirebaseUser>.Done(CurrentUser);
        }

        /// <summary>Succeeds only for an e-mail account made in this run, with its password.</summary>
        public FirebaseTask<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            KeyValuePair<string, FirebaseUser> account;
            if (credential == null || string.IsNullOrEmpty(credential.Email) ||
                !m_emailAccounts.TryGetValue(credential.Email, out account) || account.Key != credential.Password)
            {
                // This stub fails with an InvalidOperationException, where the real SDK reports a
                // FirebaseException carrying an AuthError code.
                return FirebaseTask<FirebaseUser>.Failed(new InvalidOperationException("There is no user with this e-mail and password."));
            }

            SetCurrentUser(account.Value);
            return FirebaseTask<FirebaseUser>.Done(account.Value);
        }

        public FirebaseTask<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            // Only empty values are refused here; the real service also refuses a malformed
            // address and a password shorter than six characters.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return FirebaseTask<FirebaseUser>.Failed(new ArgumentException("An e-mail address and a password are required."));
            }
            if (m_emailAccounts.ContainsKey(email))
            {
                return FirebaseTask<FirebaseUser>.Failed(new InvalidOperationException("The e-mail address is already in use."));
            }

            FirebaseUser user = new FirebaseUser(FirebaseUser.NewUserId(), false, email);
            m_emailAccounts.Add(email, new KeyValuePair<string, FirebaseUser>(password, user));
            SetCurrentUser(user);
            return FirebaseTask<FirebaseUser>.Done(user);
        }

        public void SignOut()
        {
            SetCurrentUser(null);
        }

        private void SetCurrentUser(FirebaseUser user)
        {
            if (CurrentUser == user)
            {
                return;
            }
            CurrentUser = user;
            EventHandler handler = StateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
