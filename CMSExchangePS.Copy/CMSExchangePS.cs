/*
 * Wraps a single PowerShell runspace and exposes one method per Exchange management cmdlet, so
 * native callers can query and change databases, storage groups, mailboxes and public folders on
 * one server. The constructor copies the server name from a native wide-character pointer, and
 * then openPowerShell2007 (local snap-in) or openPowerShell2010 (remote session to that server)
 * must run to set myRunSpace before any command method is called. Each command method builds a
 * fresh PowerShell pipeline on that shared runspace, adds one cmdlet and its parameters, invokes
 * it, and then passes the error stream to checkError, which turns any error into an exception.
 * closePowerShell ends the session; Dispose does not.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

unsafe class CMSExchangePS : IDisposable
{
	public RunspaceConfiguration rsConfig;

	public PSSnapInException snapInException;

	public PSSnapInInfo info;

	/// <summary>
	/// Shared by every command method; it stays null until one of the two open methods has run.
	/// </summary>
	public Runspace myRunSpace;

	/// <summary>
	/// Used as the host name in the remote connection address and as the Server argument for the
	/// public folder cmdlets.
	/// </summary>
	public string sCurrentServer;
	
	/// <summary>
	/// The pointer must reference a null-terminated UTF-16 string, because new string(char*) copies
	/// characters up to the first null character; the class is declared unsafe for this.
	/// </summary>
	public CMSExchangePS(char *wsCurrentServer)
	{
		sCurrentServer = new string(wsCurrentServer);
		ConfigurationSettings.GetConfig("startup");
	}

	private void fv()
	{
	}

	public string getServer()
	{
		return sCurrentServer;
	}

	/// <summary>
	/// Requires a prior open call, since Close is called on myRunSpace before the null test.
	/// </summary>
	public void closePowerShell()
	{
		// Trace lines print only when Module1.debugMode is nonzero.
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] closePowerShell");

		myRunSpace.Close();
		if (myRunSpace != null)
			myRunSpace.Dispose();
	}

	public Collection<PSObject> getDatabaseAvailabilityGroup()
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getDatabaseAvailabilityGroup");

		// A new pipeline per call means no commands or parameters carry over between calls; only
		// the runspace is reused.
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-DatabaseAvailabilityGroup");
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getMailboxDatabases()
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getMailboxDatabase");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-MailboxDatabase");
		// Passing the Status switch as true returns every mailbox database on the server, not just
		// one identity.
		ps.AddParameter("-Status", true);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getMailboxDatabase(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getMailboxDatabase");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-MailboxDatabase");		
		// An identity whose ToString is empty adds no Identity argument, so the cmdlet returns all
		// mailbox databases; for example "" gives every database, "DB01" gives just that one. A
		// null identity throws before the cmdlet runs.
		if (!string.IsNullOrEmpty(DBIdentity.ToString()))
			ps.AddParameter("-Identity", DBIdentity);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getMailboxDatabaseCopyStatus(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getMailboxDatabaseCopyStatus");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-MailboxDatabaseCopyStatus");
		ps.AddParameter("-Identity", DBIdentity);
		// AddParameter with only a name adds a switch, here limiting the status to the active
		// copy.
		ps.AddParameter("-Active");
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getPublicFolderDatabase(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getPublicFolderDatabase");

		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-PublicFolderDatabase");		
		ps.AddParameter("-Identity", DBIdentity);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	/// <summary>
	/// This overload takes no identity and asks for all public folder databases with status, unlike
	/// the overload above.
	/// </summary>
	public Collection<PSObject> getPublicFolderDatabase()
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getPublicFolderDatabase");

		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-PublicFolderDatabase");		
		ps.AddParameter("-Status", true);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getPublicFolderMailbox(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getPublicFolderMailbox");

		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-MailBox");		
		ps.AddParameter("-PublicFolder");
		// Same empty-string rule as getMailboxDatabase: with no identity every public folder
		// mailbox is returned.
		if (!string.IsNullOrEmpty(DBIdentity.ToString()))
			ps.AddParameter("-Identity", DBIdentity);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getMailbox(object DBName)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getMailbox, database name: " + DBName);
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-Mailbox");		
		ps.AddParameter("-Database", DBName);
		// These six recipient type details form the filter, so any other recipient kind stored in
		// the database is left out of the result.
		ArrayList arrayList = new ArrayList();
		arrayList.Add("UserMailbox");
		arrayList.Add("RoomMailbox");
		arrayList.Add("EquipmentMailbox");
		arrayList.Add("LegacyMailbox");
		arrayList.Add("SharedMailbox");
		arrayList.Add("LinkedMailbox");
		ps.AddParameter("-RecipientTypeDetails", arrayList);
		// Unlimited lifts the cmdlet's default cap on result count, so a large database returns
		// every matching mailbox.
		ps.AddParameter("-ResultSize", "unlimited");
		ps.AddParameter("-IgnoreDefaultScope", true);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getUserMailbox(object UserName)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getUserMailbox");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-Mailbox");		
		ps.AddParameter("-Identity", UserName);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getUserPrincipalNamesSuffix()
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getUserPrincipalNamesSuffix");

		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-UserPrincipalNamesSuffix");		
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public void suspendMailboxDatabaseCopy(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] suspendMailboxDatabaseCopy");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Suspend-MailboxDatabaseCopy");		
		ps.AddParameter("-Identity", DBIdentity);
		// Confirm set to false lets the cmdlet run without asking for confirmation, since this
		// hosted pipeline has no user to answer.
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void resumeMailboxDatabaseCopy(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] Resume-MailboxDatabaseCopy");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Resume-MailboxDatabaseCopy");		
		ps.AddParameter("-Identity", DBIdentity);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void updateMailboxDatabaseCopy(object DBIdentity, int bActive)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] updateMailboxDatabaseCopy");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Update-MailboxDatabaseCopy");		
		ps.AddParameter("-Identity", DBIdentity);
		// A nonzero bActive reseeds only the content index catalog; zero deletes the existing copy
		// files before reseeding them.
		if(bActive!=0)
			ps.AddParameter("-CatalogOnly", true);
		else
			ps.AddParameter("-DeleteExistingFiles", true);
		// With ManualResume the copy stays suspended after seeding, so resumeMailboxDatabaseCopy
		// has to be called afterwards.
		ps.AddParameter("-ManualResume", true);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}


	public void dismountDatabase(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] dismount-Database");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("dismount-Database");		
		ps.AddParameter("-Identity", DBIdentity);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void mountDatabase(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] mount-Database");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("mount-Database");		
		ps.AddParameter("-Identity", DBIdentity);
		ps.AddParameter("-Confirm", false);
		// AcceptDataLoss and Force let the mount go ahead even when the cmdlet would otherwise
		// stop on possible data loss.
		ps.AddParameter("-AcceptDataLoss", true);
		ps.AddParameter("-Force", true);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void setRestoreDatabase(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] setRestoreDatabase");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Set-MailboxDatabase");		
		ps.AddParameter("-Identity", DBIdentity);
		// AllowFileRestore set to true lets a restore overwrite this database's files.
		ps.AddParameter("-AllowFileRestore", true);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void setRestorePublicFolderDatabase(object DBIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] setRestorePublicFolderDatabase");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Set-PublicFolderDatabase");		
		ps.AddParameter("-Identity", DBIdentity);
		ps.AddParameter("-AllowFileRestore", true);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public Collection<PSObject> getPublicFolder(object PFIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getPublicFolder");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-PublicFolder");		
		if (!string.IsNullOrEmpty(PFIdentity.ToString()))
			ps.AddParameter("-Identity", PFIdentity);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getPublicFolderStatistics(object PFIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getPublicFolderStatistics");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-PublicFolderStatistics");		
		ps.AddParameter("-Identity", PFIdentity);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public void newPublicFolder(object PFIdentity)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] new-PublicFolder");

		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("New-PublicFolder");		
		// The value given as PFIdentity becomes the new folder's Name, created against
		// sCurrentServer.
		ps.AddParameter("-Name", PFIdentity);
		ps.AddParameter("-Server", sCurrentServer);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void setPublicFolder(object PFIdentity, object sReplicaDBs)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] set-PublicFolder");

		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Set-PublicFolder");		
		ps.AddParameter("-Identity", PFIdentity);
		ps.AddParameter("-Server", sCurrentServer);
		// sReplicaDBs is passed as given, so the caller decides the full replica list for the
		// folder.
		ps.AddParameter("-Replicas", sReplicaDBs);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void openPowerShell2007()
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] OpenPowerShell2007");
		
		RunspaceConfiguration config = RunspaceConfiguration.Create();
		PSSnapInException ex = null;
		// Loads the local Exchange 2007 admin snap-in into the configuration, so the cmdlets run
		// in this process and not over a remote session.
		config.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out ex);
		myRunSpace = RunspaceFactory.CreateRunspace(config);
		if (myRunSpace != null)
		{
			myRunSpace.Open();
		}
		else
		{
			// Thrown only if the factory returns null; an Open failure comes out of Open itself.
			throw new Exception("[CMSExchangePS] Cannot create RunSpace");
		}
	}

	public void openPowerShell2010()
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] OpenPowerShell2010");
		string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
		// The address is built from sCurrentServer, so a server named mx01 gives an http request
		// to mx01 on the powershell path, with full serialization and PowerShell version 2.0 in
		// the query string.
		Uri connectionUri = new Uri(string.Format("http://{0}/powershell?serializationLevel=Full;PSVersion=2.0", sCurrentServer));
		
		// With a null credential and Kerberos, the session authenticates as the current Windows
		// identity of this process.
		PSCredential credential = null;
		WSManConnectionInfo connectionInfo = new WSManConnectionInfo(connectionUri, shellUri, credential);

		connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
		myRunSpace = RunspaceFactory.CreateRunspace(connectionInfo);
		if (myRunSpace != null)
		{
			myRunSpace.Open();
		}
		else
		{
			throw new Exception("[CMSExchangePS] Cannot create RunSpace");
		}
	}

	public void removeMailboxDatabase(object DBName)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] Remove-MailboxDatabase");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Remove-MailboxDatabase");		
		// The database is removed from configuration without a prompt, because Confirm is false.
		ps.AddParameter("-Identity", DBName);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void removePublicFolderDatabase(object DBName)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] Remove-PublicFolderDatabase");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Remove-PublicFolderDatabase");		
		ps.AddParameter("-Identity", DBName);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void addMailboxDatabaseCopy(object DBIdentity, object MemberServer)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] AddMailboxDatabaseCopy");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Add-MailboxDatabaseCopy");		
		ps.AddParameter("-Identity", DBIdentity);
		// MemberServer names the server that will hold the new copy of the database.
		ps.AddParameter("-MailboxServer", MemberServer);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void setMailboxDatabaseCopy(object DBIdentity, object DBname)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] setMailboxDatabaseCopy");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Set-MailboxDatabaseCopy");		
		ps.AddParameter("-Identity", DBIdentity);
		// Set-MailboxDatabaseCopy is given a Name here; the value passes through unchanged.
		ps.AddParameter("-Name", DBname);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void newStorageGroup(object Server, object DBName, object SystemFolderPath, object LogFolderPath, int bRecovery)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] New-StorageGroup");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("New-StorageGroup");		
		// The storage group is created as a recovery group only when bRecovery is nonzero.
		if(bRecovery != 0)
			ps.AddParameter("-Recovery", true);
		ps.AddParameter("-Server", Server);
		ps.AddParameter("-Name", DBName);
		ps.AddParameter("-SystemFolderPath", SystemFolderPath);
		ps.AddParameter("-LogFolderPath", LogFolderPath);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		checkError(ps.Streams);
	}

	/// <summary>
	/// wcVersion plays no part in the command; only the name and the two paths reach the cmdlet.
	/// </summary>
	public void moveStorageGroupPath(char *wcVersion, object DBName, object SysFilePath, object LogFolderPath)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] Move-StorageGroupPath");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Move-StorageGroupPath");		
		ps.AddParameter("-Identity", DBName);
		ps.AddParameter("-SystemFolderPath", SysFilePath);
		ps.AddParameter("-LogFolderPath", LogFolderPath);
		// ConfigurationOnly changes only the recorded system and log paths and leaves the files in
		// place, so the files must already be at the new paths; Force skips the cmdlet's checks.
		ps.AddParameter("-ConfigurationOnly", true);
		ps.AddParameter("-Force", true);
		ps.AddParameter("-Confirm", false);
		ps.Invoke();
		
		checkError(ps.Streams);
	}
	
	public void renameMailboxDatabase(object DBIdentity, object newName)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] renameMailboxDatabase");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		// Renaming uses the same Set-MailboxDatabase cmdlet as setRestoreDatabase, here with Name
		// instead of AllowFileRestore.
		ps.AddCommand("Set-MailboxDatabase");		
		ps.AddParameter("-Identity", DBIdentity);
		ps.AddParameter("-Name", newName);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void renamePublicFolderDatabase(object DBIdentity, object newName)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] renamePublicFolderDatabase");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Set-PublicFolderDatabase");		
		ps.AddParameter("-Identity", DBIdentity);
		ps.AddParameter("-Name", newName);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public void renameStorageGroup(object DBIdentity, object newName)
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] renameStorageGroup");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Set-StorageGroup");		
		ps.AddParameter("-Identity", DBIdentity);
		ps.AddParameter("-Name", newName);
		ps.Invoke();
		checkError(ps.Streams);
	}

	public Collection<PSObject> getStorageGroup()
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getStorageGroup");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		ps.AddCommand("Get-StorageGroup");		
		// Status as true returns every storage group together with its status.
		ps.AddParameter("-Status", true);
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	public Collection<PSObject> getExchangeServer()
	{
		if (Module1.debugMode != 0)
			Console.WriteLine("[CMSExchangePS] getExchangeServer");
		
		PowerShell ps = PowerShell.Create();
		ps.Runspace = myRunSpace;
		// No filter, so every server the session can see is returned.
		ps.AddCommand("Get-ExchangeServer");		
		Collection<PSObject> result = ps.Invoke();
		checkError(ps.Streams);
		return result;
	}

	/// <summary>
	/// Joins the text of every ErrorRecord, each followed by a newline, into one exception message;
	/// for example two errors "A" and "B" give "A\nB\n". Only the error stream is read, so warnings
	/// never throw. A caller that gets this exception never receives the cmdlet's output, even if
	/// some of it succeeded. Terminating errors surface from Invoke itself, before this runs.
	/// </summary>
	public void checkError(PSDataStreams stream)
	{       
		string sOutput = "";
		if (stream.Error.Count > 0)
		{
			foreach (ErrorRecord record in stream.Error)
			{
				sOutput += record.ToString() + "\n";
			}
            
            throw new Exception(sOutput);
		}
	}

    public void setPublicFolderMailBox(object PFIdentity, object sOwnerMailBox)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] set-PublicFolder");

        PowerShell ps = PowerShell.Create();
        ps.Runspace = myRunSpace;
        ps.AddCommand("Set-PublicFolder");
        ps.AddParameter("-Identity", PFIdentity);
        ps.AddParameter("-Server", sCurrentServer);
        // OverrideContentMailbox sets the mailbox that holds this folder's content to
        // sOwnerMailBox.
        ps.AddParameter("-OverrideContentMailbox", sOwnerMailBox);
        ps.AddParameter("-Confirm", false);
        ps.Invoke();
        checkError(ps.Streams);
    }

    public Collection<PSObject> getOutlookAnywhere()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getOutlookAnywhere");

        PowerShell ps = PowerShell.Create();
        ps.Runspace = myRunSpace;
        // Returns the Outlook Anywhere settings visible through the session, with no filter.
        ps.AddCommand("Get-OutlookAnywhere");
        Collection<PSObject> result = ps.Invoke();
        checkError(ps.Streams);
        return result;
    }


    /// <summary>
    /// The body is empty, so disposing does not close or release myRunSpace; closePowerShell has to
    /// be called for that.
    /// </summary>
    protected virtual void Dispose(bool disposing)
	{
	}

	public void Dispose()
	{
		this.Dispose(true);
		// SuppressFinalize is harmless here because the class defines no finalizer.
		GC.SuppressFinalize(this);
	}
}
