using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DomainController
{
    /// <summary>
    /// A domain of the directory and its organizational units (distinguished names).
    /// </summary>
    public class DcDomain
    {
        public string name = "";
        public string dn = "";
        public List<string> ous = new List<string>();

        public override string ToString()
        {
            return name;
        }
    }

    public static class DcUtilities
    {
        /// <summary>
        /// Binds to the domain controller dc (host or host:port) over LDAP as user (FQDN\user) and
        /// returns the domains it holds, with their OUs when getOus is set (only the top level ones
        /// with topOusOnly). Credentials the controller refuses give an empty list; other failures
        /// throw. Each step is appended to debugLines.
        /// </summary>
        public static List<DcDomain> GetDomainsAndOus(string user, string pwd, string dc, bool useSsl, bool getOus, ref List<string> debugLines, bool topOusOnly)
        {
            List<DcDomain> domains = new List<DcDomain>();
            AuthenticationTypes auth = useSsl ? AuthenticationTypes.SecureSocketsLayer : AuthenticationTypes.None;
            string bindName = user;

            // Windows binds the FQDN\user form itself (negotiated); Mono's LDAP client makes a simple
            // bind, which takes a distinguished name: the user's entry in the domain's Users container.
            if (Type.GetType("Mono.Runtime") == null)
            {
                auth |= AuthenticationTypes.Secure;
            }
            else if (user.Contains("\\"))
            {
                string[] parts = user.Split(new char[] { '\\' }, 2);
                bindName = "CN=" + parts[1] + ",CN=Users," + DomainDn(parts[0]);
            }
            debugLines.Add(DateTime.Now + " Binding to LDAP://" + dc + " as " + bindName);

            try
            {
                foreach (string nc in NamingContexts(dc, bindName, pwd, auth))
                {
                    debugLines.Add("Naming context: " + nc);
                    if (!IsDomain(nc)) continue;

                    DcDomain domain = new DcDomain() { dn = nc, name = DomainName(nc) };
                    if (getOus)
                    {
                        using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + dc + "/" + nc, bindName, pwd, auth))
                        using (DirectorySearcher searcher = new DirectorySearcher(entry, "(objectClass=organizationalUnit)"))
                        {
                            searcher.SearchScope = topOusOnly ? SearchScope.OneLevel : SearchScope.Subtree;
                            foreach (SearchResult r in searcher.FindAll())
                            {
                                domain.ous.Add(r.Path.Substring(r.Path.IndexOf('/', "LDAP://".Length) + 1));
                            }
                            Unbind(searcher);
                        }
                    }
                    debugLines.Add("Domain " + domain.name + ": " + domain.ous.Count + " OUs");
                    domains.Add(domain);
                }
            }
            catch (Exception exc) when (BadCredentials(exc))
            {
                debugLines.Add("Credentials refused: " + exc.Message);
                return new List<DcDomain>();
            }

            if (domains.Count < 1)
            {
                throw new Exception("No Domains were found on the Domain Controller " + dc + ".");
            }

            return domains;
        }

        /// <summary>
        /// The namingContexts of the controller's root entry (RootDSE; Mono names it by the server
        /// alone).
        /// </summary>
        private static List<string> NamingContexts(string dc, string user, string pwd, AuthenticationTypes auth)
        {
            List<string> list = new List<string>();
            string path = "LDAP://" + dc + (Type.GetType("Mono.Runtime") == null ? "/RootDSE" : "");

            using (DirectoryEntry root = new DirectoryEntry(path, user, pwd, auth))
            using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=*)", new string[] { "namingContexts" }, SearchScope.Base))
            {
                SearchResult r = searcher.FindOne();
                if (r != null)
                {
                    foreach (object nc in r.Properties["namingContexts"]) list.Add(nc.ToString());
                }
                Unbind(searcher);
            }
            return list;
        }

        /// <summary>
        /// Mono's LDAP client closes a connection bound with credentials by sending the unbind and
        /// closing the stream before it aborts the connection's reader thread, which races with that
        /// thread as it ends (a NullReferenceException from Dispose, or the runtime aborting on the
        /// thread abort). Bound anonymously, it aborts the reader first; so a searcher's connection
        /// is rebound anonymously before it is disposed. Windows' searcher has no such field.
        /// </summary>
        private static void Unbind(DirectorySearcher searcher)
        {
            object conn = typeof(DirectorySearcher).GetField("_conn", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(searcher);
            conn?.GetType().GetMethod("Bind", new Type[] { typeof(string), typeof(string) }).Invoke(conn, new object[] { null, null });
        }

        /// <summary>
        /// A domain's naming context is made of DC= parts only; Active Directory's DNS zone
        /// partitions look alike and are left out.
        /// </summary>
        private static bool IsDomain(string dn)
        {
            foreach (string part in dn.Split(','))
            {
                if (!part.Trim().StartsWith("DC=", StringComparison.OrdinalIgnoreCase)) return false;
            }
            return !dn.StartsWith("DC=DomainDnsZones,", StringComparison.OrdinalIgnoreCase) && !dn.StartsWith("DC=ForestDnsZones,", StringComparison.OrdinalIgnoreCase);
        }

        private static string DomainName(string dn)
        {
            List<string> labels = new List<string>();
            foreach (string part in dn.Split(',')) labels.Add(part.Trim().Substring(3));
            return string.Join(".", labels.ToArray());
        }

        private static string DomainDn(string fqdn)
        {
            return "DC=" + string.Join(",DC=", fqdn.Split('.'));
        }

        /// <summary>
        /// ADSI reports refused credentials as logon failure 0x8007052E; Mono's LDAP client as
        /// result code 49 (invalidCredentials).
        /// </summary>
        private static bool BadCredentials(Exception exc)
        {
            if (exc is COMException com) return com.ErrorCode == unchecked((int)0x8007052E);
            var code = exc.GetType().GetProperty("ResultCode");
            return code != null && Convert.ToInt32(code.GetValue(exc)) == 49;
        }
    }
}
