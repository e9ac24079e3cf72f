// Stand-in for System.DirectoryServices.AccountManagement, which Mono lacks: a domain PrincipalContext and the
// UserPrincipal members 009's usertask calls, done over plain LDAP binds against the domain controller the
// context names (host[:port]). A user given as "domain.tld\name" or "name@domain.tld" is the entry
// CN=name,CN=Users,DC=domain,DC=tld; a bare name takes the domain of the context's own user.
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
	public enum ContextType { Machine = 0, Domain = 1, ApplicationDirectory = 2 }

	[Flags]
	public enum ContextOptions { Negotiate = 1, SimpleBind = 2, SecureSocketLayer = 4, Signing = 8, Sealing = 16, ServerBind = 32 }

	public class PrincipalContext : IDisposable
	{
		internal readonly string server;
		internal readonly string userName;
		internal readonly string password;

		public PrincipalContext(ContextType contextType, string name, string container)
			: this(contextType, name, container, ContextOptions.Negotiate, null, null) { }

		public PrincipalContext(ContextType contextType, string name, string userName, string password)
			: this(contextType, name, null, ContextOptions.Negotiate, userName, password) { }

		public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
		{
			if (contextType != ContextType.Domain) throw new NotSupportedException("Only domain contexts are available.");
			server = name;
			this.userName = userName;
			this.password = password;
		}

		public bool ValidateCredentials(string userName, string password)
		{
			return ValidateCredentials(userName, password, ContextOptions.Negotiate);
		}

		public bool ValidateCredentials(string userName, string password, ContextOptions options)
		{
			if (string.IsNullOrEmpty(password)) return false;
			try
			{
				using (DirectoryEntry e = Entry(Dn(userName), Dn(userName), password))
				{
					e.RefreshCache();
					PrincipalContext.Unbind(e);
				}
				return true;
			}
			catch (Exception err) when (Refused(err))
			{
				return false;
			}
		}

		internal static bool Refused(Exception err)
		{
			for (Exception e = err; e != null; e = e.InnerException)
			{
				if (e.Message.IndexOf("Invalid Credentials", StringComparison.OrdinalIgnoreCase) >= 0 || e.Message.IndexOf("No Such Object", StringComparison.OrdinalIgnoreCase) >= 0) return true;
			}
			return false;
		}

		/// <summary>
		/// Mono's LDAP client races its reader thread when it closes a connection bound with credentials
		/// (the runtime may abort); bound anonymously it does not, so an entry's connection is rebound
		/// anonymously before it is disposed.
		/// </summary>
		internal static void Unbind(DirectoryEntry e)
		{
			object conn = typeof(DirectoryEntry).GetField("_conn", Reflection.BindingFlags.NonPublic | Reflection.BindingFlags.Instance)?.GetValue(e);
			conn?.GetType().GetMethod("Bind", new Type[] { typeof(string), typeof(string) }).Invoke(conn, new object[] { null, null });
		}

		internal DirectoryEntry Entry(string dn, string bindDn, string bindPassword)
		{
			return new DirectoryEntry("LDAP://" + server + "/" + dn, bindDn, bindPassword, AuthenticationTypes.None);
		}

		internal string Dn(string name)
		{
			string domain = null;
			if (name.Contains("\\"))
			{
				domain = name.Substring(0, name.IndexOf('\\'));
				name = name.Substring(name.IndexOf('\\') + 1);
			}
			else if (name.Contains("@"))
			{
				domain = name.Substring(name.IndexOf('@') + 1);
				name = name.Substring(0, name.IndexOf('@'));
			}
			else if (userName != null && (userName.Contains("\\") || userName.Contains("@")))
			{
				string own = Dn(userName);
				domain = string.Join(".", own.Split(',').Where(p => p.StartsWith("DC=")).Select(p => p.Substring(3)));
			}
			if (string.IsNullOrEmpty(domain)) throw new ArgumentException("The domain of user " + name + " is not known.");
			return "CN=" + name + ",CN=Users," + string.Join(",", domain.Split('.').Select(p => "DC=" + p));
		}

		public void Dispose() { }
	}

	public class UserPrincipal : IDisposable
	{
		readonly PrincipalContext context;
		readonly string dn;
		string newPassword;
		string oldPassword;

		UserPrincipal(PrincipalContext context, string dn)
		{
			this.context = context;
			this.dn = dn;
		}

		public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
		{
			string dn = context.Dn(identityValue);
			try
			{
				using (DirectoryEntry e = context.Entry(dn, context.Dn(context.userName), context.password))
				{
					e.RefreshCache();
					PrincipalContext.Unbind(e);
				}
			}
			catch (Exception err) when (PrincipalContext.Refused(err))
			{
				return null;
			}
			return new UserPrincipal(context, dn);
		}

		public void SetPassword(string newPassword)
		{
			this.newPassword = newPassword;
			oldPassword = null;
		}

		public void ChangePassword(string oldPassword, string newPassword)
		{
			this.newPassword = newPassword;
			this.oldPassword = oldPassword;
			Save();
		}

		/// <summary>Writes the new password: set as the context's user, changed as the user itself with the old one.</summary>
		public void Save()
		{
			if (newPassword == null) return;
			using (DirectoryEntry e = oldPassword == null ? context.Entry(dn, context.Dn(context.userName), context.password) : context.Entry(dn, dn, oldPassword))
			{
				e.Properties["userPassword"].Value = newPassword;
				e.CommitChanges();
				PrincipalContext.Unbind(e);
			}
			newPassword = null;
		}

		public void Dispose() { }
	}
}
