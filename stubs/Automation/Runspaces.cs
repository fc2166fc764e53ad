// Stand-in for Windows PowerShell 2.0's runspaces: a local one that loads the Exchange 2007 admin
// snap-in, or a WSMan remote one to an Exchange 2010 server. Opening either reads the organization
// file named by EXCHANGE_ORG; a remote one opens only to a server of that organization.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class Runspace : IDisposable
    {
        readonly RunspaceConfiguration configuration;
        readonly WSManConnectionInfo connectionInfo;
        ExchangeOrganization organization;

        internal Runspace(RunspaceConfiguration configuration, WSManConnectionInfo connectionInfo)
        {
            this.configuration = configuration;
            this.connectionInfo = connectionInfo;
        }

        public void Open()
        {
            ExchangeOrganization opened = ExchangeOrganization.Load();
            if (connectionInfo != null && !opened.HasServer(connectionInfo.ConnectionUri.Host))
                throw new InvalidOperationException(String.Format("Connecting to remote server {0} failed: the server could not be reached.", connectionInfo.ConnectionUri.Host));
            organization = opened;
        }

        public void Close()
        {
            organization = null;
        }

        public void Dispose()
        {
            Close();
        }

        internal Collection<PSObject> Invoke(string command, Dictionary<string, object> parameters)
        {
            if (organization == null)
                throw new InvalidOperationException("The runspace is not open.");
            // Without the snap-in a local runspace knows no Exchange command.
            return organization.Run(command, parameters, configuration == null || configuration.ExchangeSnapIn);
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
        {
            return new Runspace(runspaceConfiguration, null);
        }

        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo)
        {
            return new Runspace(null, connectionInfo);
        }
    }

    public class RunspaceConfiguration
    {
        internal bool ExchangeSnapIn;

        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }

        public void AddPSSnapIn(string name, out PSSnapInException warning)
        {
            if (!name.Equals("Microsoft.Exchange.Management.PowerShell.Admin", StringComparison.OrdinalIgnoreCase))
                throw new PSSnapInException(String.Format("The Windows PowerShell snap-in '{0}' is not installed on this machine.", name));
            ExchangeSnapIn = true;
            warning = null;
        }
    }

    public class PSSnapInException : Exception
    {
        public PSSnapInException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The PowerShell enum also has Basic, Negotiate, Credssp, Digest and other values, and only
    /// these two exist in this stub.
    /// </summary>
    public enum AuthenticationMechanism
    {
        Default,
        Kerberos
    }

    public class WSManConnectionInfo
    {
        /// <summary>
        /// Only the URI is kept here: shellUri and credential are ignored, whereas the PowerShell
        /// class keeps them as its ShellUri and Credential properties.
        /// </summary>
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
        }

        public Uri ConnectionUri { get; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
    }
}
