/*
 * Tests CMSExchangePS by running its Exchange calls against the stub runspaces, which read and
 * write a JSON organization file. The constructor writes the Organization array to a fresh
 * temporary file and points EXCHANGE_ORG at it, and xUnit builds a new instance for every test, so
 * each test starts from the same organization. Open builds the object and opens either the 2007
 * local shell or the 2010 remote shell. Returned objects are checked through Names and Property,
 * and what a command wrote is checked in the file through Stored.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text.Json;
using Xunit;

public class CMSExchangePSTests
{
    /// <summary>
    /// The stub matches names case-insensitively. A backslash is doubled only for JSON, so DB1\\EX1
    /// is the copy DB1\EX1, which Identity DB1 also reaches by its prefix.
    /// </summary>
    const string Organization = @"[
  { ""Type"": ""ExchangeServer"", ""Name"": ""EX1"" }, { ""Type"": ""ExchangeServer"", ""Name"": ""EX2"" }, { ""Type"": ""ExchangeServer"", ""Name"": ""EX3"" },
  { ""Type"": ""DatabaseAvailabilityGroup"", ""Name"": ""DAG1"", ""Servers"": [ ""EX1"", ""EX2"" ] },
  { ""Type"": ""MailboxDatabase"", ""Name"": ""DB1"", ""MasterServerOrAvailabilityGroup"": ""DAG1"", ""Mounted"": true },
  { ""Type"": ""MailboxDatabase"", ""Name"": ""DB2"", ""MasterServerOrAvailabilityGroup"": ""DAG1"", ""Mounted"": true },
  { ""Type"": ""MailboxDatabaseCopyStatus"", ""Name"": ""DB1\\EX1"", ""Status"": ""Healthy"", ""Active"": true },
  { ""Type"": ""MailboxDatabaseCopyStatus"", ""Name"": ""DB1\\EX2"", ""Status"": ""Healthy"", ""Active"": false },
  { ""Type"": ""PublicFolderDatabase"", ""Name"": ""PFDB1"", ""Mounted"": true },
  { ""Type"": ""StorageGroup"", ""Name"": ""SG1"", ""SystemFolderPath"": ""E:\\SG1"" },
  { ""Type"": ""Mailbox"", ""Name"": ""alice"", ""Database"": ""DB1"", ""RecipientTypeDetails"": ""UserMailbox"" },
  { ""Type"": ""Mailbox"", ""Name"": ""bob"", ""Database"": ""DB2"", ""RecipientTypeDetails"": ""UserMailbox"" },
  { ""Type"": ""Mailbox"", ""Name"": ""Room 1"", ""Database"": ""DB1"", ""RecipientTypeDetails"": ""RoomMailbox"" },
  { ""Type"": ""Mailbox"", ""Name"": ""Discovery"", ""Database"": ""DB1"", ""RecipientTypeDetails"": ""DiscoveryMailbox"" },
  { ""Type"": ""Mailbox"", ""Name"": ""PFMailbox1"", ""Database"": ""DB1"", ""RecipientTypeDetails"": ""PublicFolderMailbox"", ""PublicFolder"": true },
  { ""Type"": ""PublicFolder"", ""Name"": ""\\Projects"" }, { ""Type"": ""PublicFolder"", ""Name"": ""\\Sales"" },
  { ""Type"": ""PublicFolderStatistics"", ""Name"": ""\\Sales"", ""ItemCount"": 40 },
  { ""Type"": ""UserPrincipalNamesSuffix"", ""Name"": ""example.com"" },
  { ""Type"": ""OutlookAnywhere"", ""Name"": ""Rpc"", ""Server"": ""EX1"" }
]";

    readonly string org = Path.GetTempFileName();

    public CMSExchangePSTests()
    {
        File.WriteAllText(org, Organization);
        Environment.SetEnvironmentVariable("EXCHANGE_ORG", org);
    }

    // Made as its caller makes it: the server's name as a char*, then an open.
    static unsafe CMSExchangePS Open(string server, bool local = false)
    {
        CMSExchangePS exchange;
        fixed (char* name = server)
            exchange = new CMSExchangePS(name);
        if (local)
            exchange.openPowerShell2007();
        else
            exchange.openPowerShell2010();
        return exchange;
    }

    static string Names(Collection<PSObject> results)
    {
        // Joins the Name of every result in the order the file lists them, for example "DB1,DB2".
        // An empty result gives an empty string.
        return String.Join(",", results.Select(o => o.Properties["Name"].Value));
    }

    static object Property(Collection<PSObject> results, string name)
    {
        // Single throws unless exactly one object came back. The ?. turns a property the object
        // lacks into null, which is how the tests assert that a property was not returned.
        return results.Single().Properties[name]?.Value;
    }

    // An object as the organization file holds it after the commands.
    string Stored(string name, string property)
    {
        // Reads the file afresh, so it shows what the last changing command wrote, and Single
        // throws unless exactly one object has the name. JsonElement.ToString gives True or False
        // for a boolean, which is why the tests expect "True".
        JsonElement o = JsonDocument.Parse(File.ReadAllText(org)).RootElement.EnumerateArray().Single(e => e.GetProperty("Name").GetString() == name);
        return o.TryGetProperty(property, out JsonElement value) ? value.ToString() : null;
    }

    [Fact]
    public void OpensLocallyAndRemotelyAndCloses()
    {
        CMSExchangePS local = Open("EX3", local: true);
        Assert.Equal("EX1,EX2,EX3", Names(local.getExchangeServer()));
        local.closePowerShell();
        // After closePowerShell the stub runspace holds no organization, so the next command
        // throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => local.getExchangeServer());

        // The stub compares server names case-insensitively, so ex1 opens to EX1, while getServer
        // returns the name as it was passed.
        CMSExchangePS remote = Open("ex1");
        Assert.Equal("ex1", remote.getServer());
        Assert.Equal("DAG1", Names(remote.getDatabaseAvailabilityGroup()));
        remote.closePowerShell();
    }

    [Fact]
    public void RemoteOpenToAServerOutsideTheOrganizationFails()
    {
        // EX9 is not an ExchangeServer in the file, so the stub's Open throws before any command
        // runs.
        Assert.Throws<InvalidOperationException>(() => Open("EX9"));
    }

    [Fact]
    public void ReadsTheOrganization()
    {
        CMSExchangePS exchange = Open("EX1");
        Assert.Equal(new object[] { "EX1", "EX2" }, (Property(exchange.getDatabaseAvailabilityGroup(), "Servers") as System.Collections.IEnumerable).Cast<object>());
        Assert.Equal("EX1", Property(exchange.getOutlookAnywhere(), "Server"));
        Assert.Equal("example.com", Names(exchange.getUserPrincipalNamesSuffix()));
        Assert.Equal(@"E:\SG1", Property(exchange.getStorageGroup(), "SystemFolderPath"));
    }

    [Fact]
    public void ReadsDatabasesAndTheActiveCopy()
    {
        CMSExchangePS exchange = Open("EX1");
        // The stub drops Mounted unless a Status parameter is passed. So getMailboxDatabases must
        // pass Status, and getMailboxDatabase, checked just below, must not.
        Assert.Equal(new object[] { true, true }, exchange.getMailboxDatabases().Select(o => o.Properties["Mounted"].Value));
        Collection<PSObject> all = exchange.getMailboxDatabase("");
        Assert.Equal("DB1,DB2", Names(all));
        Assert.Null(all[0].Properties["Mounted"]);
        Assert.Equal("DB2", Names(exchange.getMailboxDatabase("DB2")));
        // Identity DB1 reaches both DB1\EX1 and DB1\EX2 through the prefix rule, but only the copy
        // whose Active is true is expected back.
        Assert.Equal(@"DB1\EX1", Names(exchange.getMailboxDatabaseCopyStatus("DB1")));
    }

    [Fact]
    public void ReadsMailboxes()
    {
        CMSExchangePS exchange = Open("EX1");
        // DB1 holds alice, Room 1, Discovery and PFMailbox1, so the call must pass a further
        // filter that leaves out the last two.
        Assert.Equal("alice,Room 1", Names(exchange.getMailbox("DB1")));
        Assert.Equal("bob", Names(exchange.getUserMailbox("bob")));
        Assert.Equal("PFMailbox1", Names(exchange.getPublicFolderMailbox("")));
    }

    [Fact]
    public void ReadsPublicFolders()
    {
        CMSExchangePS exchange = Open("EX1");
        Assert.Equal(true, Property(exchange.getPublicFolderDatabase(), "Mounted"));
        Assert.Equal("PFDB1", Names(exchange.getPublicFolderDatabase("PFDB1")));
        Assert.Equal(@"\Projects,\Sales", Names(exchange.getPublicFolder("")));
        Assert.Equal(@"\Sales", Names(exchange.getPublicFolder(@"\Sales")));
        // A JSON integer is read back as a long, so the expected value is 40L; an int 40 would not
        // compare equal.
        Assert.Equal(40L, Property(exchange.getPublicFolderStatistics(@"\Sales"), "ItemCount"));
    }

    [Fact]
    public void SuspendsResumesUpdatesAndSetsACopy()
    {
        CMSExchangePS exchange = Open("EX1");
        exchange.suspendMailboxDatabaseCopy(@"DB1\EX1");
        Assert.Equal("Suspended", Property(exchange.getMailboxDatabaseCopyStatus("DB1"), "Status"));
        exchange.resumeMailboxDatabaseCopy(@"DB1\EX1");
        Assert.Equal("Healthy", Property(exchange.getMailboxDatabaseCopyStatus("DB1"), "Status"));
        // With 1 the copy ends Suspended with CatalogOnly set, which in the stub means
        // ManualResume was passed as true. With 0, below, DeleteExistingFiles is set instead and
        // CatalogOnly is absent.
        exchange.updateMailboxDatabaseCopy(@"DB1\EX1", 1);
        Collection<PSObject> copy = exchange.getMailboxDatabaseCopyStatus("DB1");
        Assert.Equal("Suspended", Property(copy, "Status"));
        Assert.Equal(true, Property(copy, "CatalogOnly"));
        Assert.Null(Property(copy, "DeleteExistingFiles"));
        exchange.updateMailboxDatabaseCopy(@"DB1\EX2", 0);
        Assert.Equal("True", Stored(@"DB1\EX2", "DeleteExistingFiles"));
        Assert.Null(Stored(@"DB1\EX2", "CatalogOnly"));
        exchange.setMailboxDatabaseCopy(@"DB1\EX2", "Lagged");
        Assert.Equal("False", Stored("Lagged", "Active"));
    }

    [Fact]
    public void DismountsAndMountsDatabases()
    {
        CMSExchangePS exchange = Open("EX3", local: true);
        exchange.dismountDatabase("DB1");
        exchange.dismountDatabase("PFDB1");
        Assert.Equal(new object[] { false, true }, exchange.getMailboxDatabases().Select(o => o.Properties["Mounted"].Value));
        Assert.Equal(false, Property(exchange.getPublicFolderDatabase(), "Mounted"));
        exchange.mountDatabase("DB1");
        Assert.Equal(new object[] { true, true }, exchange.getMailboxDatabases().Select(o => o.Properties["Mounted"].Value));
    }

    [Fact]
    public void AllowsFileRestore()
    {
        CMSExchangePS exchange = Open("EX1");
        exchange.setRestoreDatabase("DB1");
        exchange.setRestorePublicFolderDatabase("PFDB1");
        Assert.Equal(true, Property(exchange.getMailboxDatabase("DB1"), "AllowFileRestore"));
        // Setting DB1 must leave DB2 alone. A property that was never set is absent, so Property
        // gives null.
        Assert.Null(Property(exchange.getMailboxDatabase("DB2"), "AllowFileRestore"));
        Assert.Equal(true, Property(exchange.getPublicFolderDatabase("PFDB1"), "AllowFileRestore"));
    }

    [Fact]
    public void MakesAndSetsAPublicFolder()
    {
        CMSExchangePS exchange = Open("EX1");
        exchange.newPublicFolder(@"\Support");
        exchange.setPublicFolder(@"\Support", new[] { "PFDB1", "PFDB2" });
        exchange.setPublicFolderMailBox(@"\Support", "PFMailbox1");
        Collection<PSObject> folder = exchange.getPublicFolder(@"\Support");
        // The stub's Set drops Server and only New keeps it, so EX1 here comes from the folder's
        // creation on the server it was opened to.
        Assert.Equal("EX1", Property(folder, "Server"));
        Assert.Equal(new[] { "PFDB1", "PFDB2" }, Property(folder, "Replicas"));
        Assert.Equal("PFMailbox1", Property(folder, "OverrideContentMailbox"));
        // alice is a Mailbox without PublicFolder true, so the stub rejects her as a content
        // mailbox. Assert.Throws matches the exact type, so the stub's CommandError must reach the
        // test as a plain Exception.
        Assert.Throws<Exception>(() => exchange.setPublicFolderMailBox(@"\Support", "alice"));
        Assert.Throws<Exception>(() => exchange.newPublicFolder(@"\Support"));
    }

    [Fact]
    public void RemovesDatabases()
    {
        CMSExchangePS exchange = Open("EX1");
        exchange.removeMailboxDatabase("DB2");
        exchange.removePublicFolderDatabase("PFDB1");
        Assert.Equal("DB1", Names(exchange.getMailboxDatabases()));
        // With no identity given, the stub returns an empty collection rather than an error when
        // nothing matches.
        Assert.Empty(exchange.getPublicFolderDatabase());
    }

    [Fact]
    public void AddsCopiesOnlyWithinTheAvailabilityGroup()
    {
        CMSExchangePS exchange = Open("EX1");
        // DB2 belongs to DAG1, whose Servers are EX1 and EX2, so a copy on EX1 is allowed and
        // stored as DB2\EX1.
        exchange.addMailboxDatabaseCopy("DB2", "EX1");
        Assert.Equal("EX1", Stored(@"DB2\EX1", "MailboxServer"));
        Exception e = Assert.Throws<Exception>(() => exchange.addMailboxDatabaseCopy("DB1", "EX3"));
        Assert.Contains("EX3", e.Message);
        // The stub checks membership before it writes, so nothing reaches the file. DB1\\EX3 is
        // the name as the serializer would have escaped it.
        Assert.DoesNotContain(@"DB1\\EX3", File.ReadAllText(org));
    }

    [Fact]
    public void MakesMovesAndRenamesStorageGroupsAndDatabases()
    {
        CMSExchangePS exchange = Open("EX3", local: true);
        // The last argument decides recovery: 1 gives RSG a Recovery of true, and 0 leaves SG2
        // with no Recovery property at all.
        exchange.newStorageGroup("EX3", "SG2", @"F:\SG2", @"F:\SG2\Logs", 0);
        exchange.newStorageGroup("EX3", "RSG", @"F:\RSG", @"F:\RSG\Logs", 1);
        unsafe
        {
            fixed (char* version = "2007")
                exchange.moveStorageGroupPath(version, "SG1", @"G:\SG1", @"G:\SG1\Logs");
        }
        exchange.renameStorageGroup("SG2", "SG3");
        exchange.renameMailboxDatabase("DB2", "DB3");
        exchange.renamePublicFolderDatabase("PFDB1", "PFDB2");
        Collection<PSObject> groups = exchange.getStorageGroup();
        // New objects are appended to the file's list, and a rename only changes Name in place. So
        // the order is SG1, then SG2 renamed to SG3, then RSG.
        Assert.Equal("SG1,SG3,RSG", Names(groups));
        Assert.Equal(@"G:\SG1", groups[0].Properties["SystemFolderPath"].Value);
        Assert.Equal(@"G:\SG1\Logs", groups[0].Properties["LogFolderPath"].Value);
        Assert.Null(groups[1].Properties["Recovery"]);
        Assert.Equal(true, groups[2].Properties["Recovery"].Value);
        Assert.Equal("DB1,DB3", Names(exchange.getMailboxDatabases()));
        Assert.Equal("PFDB2", Names(exchange.getPublicFolderDatabase()));
    }

    [Fact]
    public void AnIdentityThatMatchesNothingIsRaised()
    {
        CMSExchangePS exchange = Open("EX1");
        Exception e = Assert.Throws<Exception>(() => exchange.getUserMailbox("nobody"));
        // The text is the stub's not-found message followed by a line break.
        Assert.Equal("The operation couldn't be performed because object 'nobody' couldn't be found.\n", e.Message);
    }

    [Fact]
    public void DebugModePrintsTheTraceLine()
    {
        CMSExchangePS exchange = Open("EX1");
        // Output captures the console. The finally block resets debugMode, so a failure can't
        // leave it on for later tests, which run one at a time.
        string output = QuavaVelTests.Output(() =>
        {
            try
            {
                Module1.debugMode = 1;
                exchange.getStorageGroup();
                Module1.debugMode = 0;
                exchange.getExchangeServer();
            }
            finally
            {
                Module1.debugMode = 0;
            }
        });
        // Only the call made while debugMode was 1 prints its trace line.
        Assert.Equal("[CMSExchangePS] getStorageGroup\n", output);
    }
}
