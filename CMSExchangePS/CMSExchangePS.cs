/*
 * Runs mail-server management cmdlets through one shared PowerShell runspace held in myRunSpace.
 * The constructor only records the server name, so openPowerShell2007 (in-process snap-in) or
 * openPowerShell2010 (remote WSMan session to sCurrentServer) must run before any command method,
 * and closePowerShell ends the session. Each command method builds a fresh PowerShell pipeline
 * bound to that runspace, adds a single cmdlet with its parameters, invokes it, and hands the
 * pipeline's streams to checkError. checkError turns any non-terminating error records into one
 * Exception. Query methods return the raw PSObject collection to the caller; action methods
 * discard the output.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

internal class CMSExchangePS : IDisposable
{
    public RunspaceConfiguration rsConfig;
    public PSSnapInException snapInException;
    public PSSnapInInfo info;
    /// <summary>
    /// The runspace that every command method binds its pipeline to; it is null until an open
    /// method assigns it, and it is replaced on each open call.
    /// </summary>
    public Runspace myRunSpace;

    /// <summary>
    /// Server name taken from the constructor; it becomes the host of the remote connection URI and
    /// the -Server value for the public folder commands.
    /// </summary>
    public string sCurrentServer;

    /// <summary>
    /// The pointer must reference a null-terminated UTF-16 string, because new string(char*) reads
    /// characters until it finds a zero; a null pointer yields an empty string.
    /// </summary>
    public unsafe CMSExchangePS(char* wsCurrentServer)
    {
        sCurrentServer = new string(wsCurrentServer);
        // Reads the "startup" section of the application configuration; the returned object is not
        // stored.
        ConfigurationSettings.GetConfig("startup");
    }

    void fg()
    {

    }

    public String getServer()
    {
        return sCurrentServer;
    }

    /// <summary>
    //  closePowerShell
    /// </summary>
    public void closePowerShell()
    {
        // A nonzero Module1.debugMode prints a trace line to the console; the command methods
        // below begin the same way.
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] closePowerShell");
        
        // After this the field still refers to the closed and disposed runspace, so an open method
        // must be called again before any further command.
        myRunSpace.Close();

        if (myRunSpace != null)
            myRunSpace.Dispose();
    }

    public Collection<PSObject> getDatabaseAvailabilityGroup()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getDatabaseAvailabilityGroup");

        // A new pipeline per call keeps commands from accumulating; only the runspace, and with it
        // the remote session, is shared between calls.
        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-DatabaseAvailabilityGroup");
        // Invoke throws directly on a terminating error, so checkError only sees errors that let
        // the cmdlet finish.
        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }

    public Collection<PSObject> getMailboxDatabases()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getMailboxDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-MailboxDatabase");
        // -Status true asks the cmdlet to query live state, such as mount status, instead of
        // returning only stored configuration.
        PowerShellInstance.AddParameter("-Status", true);
        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }

    /// <summary>
	//  getMailboxDatabase
	/// </summary>
    public Collection<PSObject> getMailboxDatabase(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getMailboxDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-MailboxDatabase");

        // DBIdentity must not be null, since ToString is called on it. An empty string adds no
        // -Identity, so "" lists every database while "DB01" returns just that one.
        if (!String.IsNullOrEmpty(DBIdentity.ToString()))
        {
            PowerShellInstance.AddParameter("-Identity", DBIdentity);
        }

        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }


    /// <summary>
	//  getMailboxDatabaseCopyStatus
	/// </summary>
    public Collection<PSObject> getMailboxDatabaseCopyStatus(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getMailboxDatabaseCopyStatus");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-MailboxDatabaseCopyStatus");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        // AddParameter with a name only adds a switch; -Active limits the result to the copy that
        // is currently active.
        PowerShellInstance.AddParameter("-Active");

        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);   
        
        return results;
    }

    /// <summary>
	//  getPublicFolderDatabase
	/// </summary>
    public Collection<PSObject> getPublicFolderDatabase(object DBIdentity)
    {		
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getPublicFolderDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-PublicFolderDatabase");
        // Unlike getMailboxDatabase, this overload always passes -Identity, even when the value is
        // empty.
        PowerShellInstance.AddParameter("-Identity", DBIdentity);

        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }
    /// <summary>
    /// Overload without an identity: lists all public folder databases, with live status through
    /// -Status.
    /// </summary>
    public Collection<PSObject> getPublicFolderDatabase()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getPublicFolderDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-PublicFolderDatabase");
        PowerShellInstance.AddParameter("-Status", true);

        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }
    public Collection<PSObject> getPublicFolderMailbox(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getPublicFolderMailbox");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-MailBox");
        // The -PublicFolder switch restricts Get-Mailbox to public folder mailboxes; identity
        // follows the same empty-string rule as getMailboxDatabase.
        PowerShellInstance.AddParameter("-PublicFolder");
        if (!String.IsNullOrEmpty(DBIdentity.ToString()))
        {
            PowerShellInstance.AddParameter("-Identity", DBIdentity);
        }
        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }
    public Collection<PSObject> getMailbox(object DBName)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getMailbox, database name: " + DBName);

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-Mailbox");
        PowerShellInstance.AddParameter("-Database", DBName);

        // The six recipient type names go in as one list and bind to the multi-valued
        // -RecipientTypeDetails parameter; mailboxes of any other type in the database are left
        // out of the result.
        ArrayList RecipientTypeDetails = new ArrayList();
        RecipientTypeDetails.Add("UserMailbox");
        RecipientTypeDetails.Add("RoomMailbox");
        RecipientTypeDetails.Add("EquipmentMailbox");
        RecipientTypeDetails.Add("LegacyMailbox");
        RecipientTypeDetails.Add("SharedMailbox");
        RecipientTypeDetails.Add("LinkedMailbox");

        PowerShellInstance.AddParameter("-RecipientTypeDetails", RecipientTypeDetails);

        // "unlimited" lifts the cmdlet's default cap on returned objects, so large databases are
        // listed in full.
        PowerShellInstance.AddParameter("-ResultSize", "unlimited");
        // Searches the whole directory instead of the session's default recipient scope, so
        // mailboxes outside that scope are still found.
        PowerShellInstance.AddParameter("-IgnoreDefaultScope", true);
        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }
    public Collection<PSObject> getUserMailbox(object UserName)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getUserMailbox");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-Mailbox");
        PowerShellInstance.AddParameter("-Identity", UserName);
        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }
    public Collection<PSObject> getUserPrincipalNamesSuffix()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getUserPrincipalNamesSuffix");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-UserPrincipalNamesSuffix");
        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }

    /// <summary>
	//  suspendMailboxDatabaseCopy
	/// </summary>
    public void suspendMailboxDatabaseCopy(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] suspendMailboxDatabaseCopy");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Suspend-MailboxDatabaseCopy");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        // -Confirm false keeps the cmdlet from prompting, since this host offers no user to answer
        // a prompt; the other action methods pass it for the same reason.
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);    
    }

    /// <summary>
	//  resumeMailboxDatabaseCopy
	/// </summary>
    public void resumeMailboxDatabaseCopy(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] Resume-MailboxDatabaseCopy");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Resume-MailboxDatabaseCopy");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }

    /// <summary>
	//  updateMailboxDatabaseCopy
	/// </summary>
    public void updateMailboxDatabaseCopy(object DBIdentity, int bActive)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] updateMailboxDatabaseCopy");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Update-MailboxDatabaseCopy");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
       
        // A nonzero bActive reseeds only the content index catalog and leaves the database files
        // alone; zero does a full reseed that first deletes the copy's existing files.
        if (bActive != 0)
            PowerShellInstance.AddParameter("-CatalogOnly", true);
        else
            PowerShellInstance.AddParameter("-DeleteExistingFiles", true);

        // With -ManualResume the copy stays suspended after the update, so
        // resumeMailboxDatabaseCopy has to be called to restart replication.
        PowerShellInstance.AddParameter("-ManualResume", true);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);    
    }

    /// <summary>
	//  dismountDatabase
	/// </summary>
    public void dismountDatabase(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] dismount-Database");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("dismount-Database");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);    
    }

    /// <summary>
	//  MountDatabase
	/// </summary>
    public void mountDatabase(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] mount-Database");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("mount-Database");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        PowerShellInstance.AddParameter("-Confirm", false);
        // -AcceptDataLoss and -Force let the mount go ahead even when log files are missing, with
        // no extra prompt.
        PowerShellInstance.AddParameter("-AcceptDataLoss", true);
        PowerShellInstance.AddParameter("-Force", true);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);   
    }

    /// <summary>
	//  setRestoreDatabase
	/// </summary>
    public void setRestoreDatabase(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] setRestoreDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Set-MailboxDatabase");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        // Marks the database so a restore may overwrite its files.
        PowerShellInstance.AddParameter("-AllowFileRestore", true);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }


    /// <summary>
	//  setRestorePublicFolderDatabase
	/// </summary>
    public void setRestorePublicFolderDatabase(object DBIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] setRestorePublicFolderDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Set-PublicFolderDatabase");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        PowerShellInstance.AddParameter("-AllowFileRestore", true);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);  
    }

    /// <summary>
	//  get-publicFolder
	/// </summary>
    public Collection<PSObject> getPublicFolder(object PFIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getPublicFolder");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-PublicFolder");

        // PFIdentity must not be null; an empty value omits -Identity so the cmdlet returns its
        // default result.
        if (!String.IsNullOrEmpty(PFIdentity.ToString()))
        {
            PowerShellInstance.AddParameter("-Identity", PFIdentity);
        }
        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
        
    }

    ///<summary>
    /// get-PublicFolderStatistics
    ///</summary>
    public Collection<PSObject> getPublicFolderStatistics(object PFIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getPublicFolderStatistics");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-PublicFolderStatistics");
        PowerShellInstance.AddParameter("-Identity", PFIdentity);
        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams); 

        return results;
    }

    /// <summary>
	//  new-publicFolder
	/// </summary>
    public void newPublicFolder(object PFIdentity)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] new-PublicFolder");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("New-PublicFolder");
        // PFIdentity is passed as the new folder's name and the folder is created through
        // sCurrentServer.
        PowerShellInstance.AddParameter("-Name", PFIdentity);
        PowerShellInstance.AddParameter("-Server", sCurrentServer);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
        
    }

    /// <summary>
	//  set-publicFolder
	/// </summary>
    public void setPublicFolder(object PFIdentity, object sReplicaDBs)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] set-PublicFolder");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Set-PublicFolder");
        PowerShellInstance.AddParameter("-Identity", PFIdentity);
        PowerShellInstance.AddParameter("-Server", sCurrentServer);
        // Set-PublicFolder replaces the folder's replica list with sReplicaDBs instead of adding
        // to it.
        PowerShellInstance.AddParameter("-Replicas", sReplicaDBs);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

    }

    /// <summary>
	//  OpenPowerShell2007
	/// </summary>
    public void openPowerShell2007()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] OpenPowerShell2007");

        // Builds a local configuration and loads the management snap-in in-process; sCurrentServer
        // plays no part here, so commands run against this machine's installation.
        RunspaceConfiguration config = RunspaceConfiguration.Create();
        PSSnapInException warning = null;
        // AddPSSnapIn throws if the snap-in is not registered; warning receives load warnings and
        // is not inspected.
        config.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out warning);
        myRunSpace = RunspaceFactory.CreateRunspace(config);

        // A failed creation throws a plain Exception; on success Open is synchronous, so the
        // runspace is ready when this method returns.
        if (myRunSpace != null)
            myRunSpace.Open();
        else
            throw new Exception("[CMSExchangePS] Cannot create RunSpace");
    }

    /// <summary>
	//  OpenPowerShell2010
	/// </summary>
    public void openPowerShell2010()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] OpenPowerShell2010");

        // The shell URI picks the remote endpoint configuration that exposes the management
        // cmdlets.
        string shellUri = @"http://schemas.microsoft.com/powershell/Microsoft.Exchange";
        // A null credential makes the connection authenticate as the identity the process runs
        // under.
        PSCredential credential = null;
        // sCurrentServer becomes the host of the connection URI; serializationLevel=Full asks the
        // server to return objects with their nested properties serialized instead of flattened to
        // strings.
        WSManConnectionInfo connectionInfo = new WSManConnectionInfo(
                    new Uri(string.Format("http://{0}/powershell?serializationLevel=Full;PSVersion=2.0", sCurrentServer)),
                    shellUri, credential);
        // Kerberos needs a server name it can map to a service principal, so sCurrentServer should
        // be a host name rather than an IP address.
        connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

        myRunSpace = RunspaceFactory.CreateRunspace(connectionInfo);

        if (myRunSpace != null)
            myRunSpace.Open();
        else
            throw new Exception("[CMSExchangePS] Cannot create RunSpace");
    }

    /// <summary>
    //  removing database
    /// </summary>
    public void removeMailboxDatabase(object DBName)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] Remove-MailboxDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Remove-MailboxDatabase");
        // Removes the database object by identity; any files on disk are outside what this cmdlet
        // is asked to do here.
        PowerShellInstance.AddParameter("-Identity", DBName);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }

    public void removePublicFolderDatabase(object DBName)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] Remove-PublicFolderDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Remove-PublicFolderDatabase");
        PowerShellInstance.AddParameter("-Identity", DBName);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }

    /// <summary>
    //  AddMailboxDatabaseCopy
    /// </summary>
    public void addMailboxDatabaseCopy(object DBIdentity, object MemberServer)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] AddMailboxDatabaseCopy");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Add-MailboxDatabaseCopy");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        // Creates a new copy of the database on MemberServer, which must be able to host a copy of
        // it.
        PowerShellInstance.AddParameter("-MailboxServer", MemberServer);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }

    
    /// <summary>
    //  db copy by database name
    /// </summary>
    public void setMailboxDatabaseCopy(object DBIdentity, object DBname)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] setMailboxDatabaseCopy");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Set-MailboxDatabaseCopy");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        // This changes the existing copy; addMailboxDatabaseCopy makes a new one.
        PowerShellInstance.AddParameter("-Name", DBname);        
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }
    
    /// <summary>
    //  new-storageGroup
    /// </summary>
    public void newStorageGroup(object Server, object DBName, object SystemFolderPath, object LogFolderPath, int bRecovery)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] New-StorageGroup");


        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        // Creates a storage group on Server at the given system and log folder paths; the recovery
        // switch is added only when requested.
        PowerShellInstance.AddCommand("New-StorageGroup");

        // A nonzero bRecovery creates a recovery storage group. Data mounted in a recovery group is
        // not reachable by clients and serves only for extraction.
        if (bRecovery != 0)
        {
            PowerShellInstance.AddParameter("-Recovery", true);
        }
        
        PowerShellInstance.AddParameter("-Server", Server);
        PowerShellInstance.AddParameter("-Name", DBName);
        PowerShellInstance.AddParameter("-SystemFolderPath", SystemFolderPath);
        PowerShellInstance.AddParameter("-LogFolderPath", LogFolderPath);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }
    
    /// <summary>
    //  move-storageGroupPath
    /// </summary>
    public unsafe void moveStorageGroupPath(char* wcVersion, object DBName, object SysFilePath, object LogFolderPath)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] Move-StorageGroupPath");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Move-StorageGroupPath");
        PowerShellInstance.AddParameter("-Identity", DBName);
        PowerShellInstance.AddParameter("-SystemFolderPath", SysFilePath);
        PowerShellInstance.AddParameter("-LogFolderPath", LogFolderPath);
        // -ConfigurationOnly changes only the recorded paths without moving any files, so the
        // files must already be at, or be moved separately to, the new locations.
        PowerShellInstance.AddParameter("-ConfigurationOnly", true); 
        // -Force suppresses the cmdlet's remaining prompts and checks, so the path change goes
        // ahead unattended.
        PowerShellInstance.AddParameter("-Force", true);
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }
    
    
    /// <summary>
    //  rename-mailboxDatabase
    /// </summary>
    public void renameMailboxDatabase(object DBIdentity, object newName)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] renameMailboxDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        // Renaming is done through Set-MailboxDatabase -Name; the identity passed in is the
        // current name or another identifier.
        PowerShellInstance.AddCommand("Set-MailboxDatabase");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        PowerShellInstance.AddParameter("-Name", newName);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
        
    }

    /// <summary>
    //  renamePublicFolderDatabase
    /// </summary>
    public void renamePublicFolderDatabase(object DBIdentity, object newName)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] renamePublicFolderDatabase");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Set-PublicFolderDatabase");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        PowerShellInstance.AddParameter("-Name", newName);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }

    /// <summary>
    //  renameStorageGroup
    /// </summary>
    public void renameStorageGroup(object DBIdentity, object newName)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] renameStorageGroup");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        // Storage groups are renamed the same way as databases, through Set-StorageGroup -Name.
        PowerShellInstance.AddCommand("Set-StorageGroup");
        PowerShellInstance.AddParameter("-Identity", DBIdentity);
        PowerShellInstance.AddParameter("-Name", newName);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }

    /// <summary>
    //  getStorageGroup
    /// </summary>
    public Collection<PSObject> getStorageGroup()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getStorageGroup");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-StorageGroup");
        // -Status true includes live state for each storage group in the output.
        PowerShellInstance.AddParameter("-Status", true);

        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }
    public Collection<PSObject> getExchangeServer()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getExchangeServer");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-ExchangeServer");

        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }

    /// <summary>
    /// Joins every error record into one message, each followed by a newline, and throws it; two
    /// errors "A" and "B" give "A\nB\n". With no errors it returns silently, and results already
    /// produced are dropped whenever it throws.
    /// </summary>
    public void checkError(PSDataStreams stream)
    {
        string sMessage = "";
        if (stream.Error.Count > 0)
        {
            foreach (var error in stream.Error)
            {
                sMessage += error.ToString() + "\n";
            }

            throw new Exception(sMessage);
        }
    }
    public void setPublicFolderMailBox(object PFIdentity, object sOwnerMailBox)
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] set-PublicFolder");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;


        PowerShellInstance.AddCommand("Set-PublicFolder");
        PowerShellInstance.AddParameter("-Identity", PFIdentity);
        PowerShellInstance.AddParameter("-Server", sCurrentServer);
        // -OverrideContentMailbox points the folder's content to sOwnerMailBox, applied through
        // sCurrentServer.
        PowerShellInstance.AddParameter("-OverrideContentMailbox", sOwnerMailBox);    
        PowerShellInstance.AddParameter("-Confirm", false);
        PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);
    }

    public Collection<PSObject> getOutlookAnywhere()
    {
        if (Module1.debugMode != 0)
            Console.WriteLine("[CMSExchangePS] getOutlookAnywhere");

        PowerShell PowerShellInstance = PowerShell.Create();
        PowerShellInstance.Runspace = myRunSpace;

        PowerShellInstance.AddCommand("Get-OutlookAnywhere");

        Collection<PSObject> results = PowerShellInstance.Invoke();
        checkError(PowerShellInstance.Streams);

        return results;
    }

    /// <summary>
    /// Does no cleanup and leaves the runspace untouched; closePowerShell is what closes it, and a
    /// derived class may override this method to add cleanup.
    /// </summary>
    protected virtual void Dispose(bool safe)
    {
    }
    public void Dispose()
    {
        Dispose(true);
        // Standard dispose pattern: tells the runtime no finalizer needs to run for this object
        // once Dispose has been called.
        GC.SuppressFinalize(this);
    }            
}
