// Stand-in for the Exchange management shell behind the runspaces: the organization is the JSON
// file named by EXCHANGE_ORG, an array of objects with Type (the cmdlet noun), Name and other
// properties. Each command that changes something writes the file back, so the state lasts from
// run to run as on a server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace System.Management.Automation
{
    internal class ExchangeOrganization
    {
        // An error the command reports on its error stream rather than throws.
        internal class CommandError : Exception
        {
            public CommandError(string message) : base(message)
            {
            }
        }

        static readonly string[] Types = { "ExchangeServer", "DatabaseAvailabilityGroup", "MailboxDatabase", "MailboxDatabaseCopyStatus",
            "PublicFolderDatabase", "StorageGroup", "Mailbox", "PublicFolder", "PublicFolderStatistics", "UserPrincipalNamesSuffix", "OutlookAnywhere" };

        // Parameters that a Get command doesn't filter on, and that a change doesn't keep.
        static readonly string[] NoFilter = { "Identity", "Status", "ResultSize", "IgnoreDefaultScope" };
        static readonly string[] NoProperty = { "Identity", "Confirm", "Force", "Server" };

        readonly string path;
        readonly List<Dictionary<string, object>> objects;

        ExchangeOrganization(string path, List<Dictionary<string, object>> objects)
        {
            this.path = path;
            this.objects = objects;
        }

        public static ExchangeOrganization Load()
        {
            string path = Environment.GetEnvironmentVariable("EXCHANGE_ORG");
            if (String.IsNullOrEmpty(path))
                throw new InvalidOperationException("EXCHANGE_ORG names no Exchange organization file.");
            List<Dictionary<string, object>> objects = new List<Dictionary<string, object>>();
            foreach (JsonElement element in JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateArray())
            {
                Dictionary<string, object> o = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (JsonProperty property in element.EnumerateObject())
                    o[property.Name] = Value(property.Value);
                objects.Add(o);
            }
            return new ExchangeOrganization(path, objects);
        }

        static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Array: return e.EnumerateArray().Select(i => i.ToString()).ToList();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                default: return e.GetString();
            }
        }

        // A parameter's value as the file keeps it: a list of strings for a list, text for another object.
        static object Property(object value)
        {
            if (value == null || value is string || value is bool || value is int || value is long || value is double)
                return value;
            if (value is IEnumerable list)
                return list.Cast<object>().Select(Text).ToList();
            return Text(value);
        }

        public static string Text(object value)
        {
            if (value is IEnumerable list && !(value is string))
                return "{" + String.Join(", ", list.Cast<object>().Select(Text)) + "}";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static object Get(Dictionary<string, object> o, string name)
        {
            return o.TryGetValue(name, out object value) ? value : null;
        }

        static bool Equal(object a, object b)
        {
            return String.Equals(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
        }

        // DB1 names DB1 itself and the objects below it, such as its copy DB1\EX2.
        static bool Matches(Dictionary<string, object> o, object identity)
        {
            string name = Text(Get(o, "Name"));
            return Equal(name, identity) || name.StartsWith(Text(identity) + "\\", StringComparison.OrdinalIgnoreCase);
        }

        public bool HasServer(string name)
        {
            return objects.Any(o => Equal(o["Type"], "ExchangeServer") && Equal(o["Name"], name));
        }

        List<Dictionary<string, object>> Find(string[] types, object identity)
        {
            List<Dictionary<string, object>> found = objects.Where(o => types.Any(t => Equal(o["Type"], t)) && (identity == null || Matches(o, identity))).ToList();
            if (identity != null && found.Count == 0)
                throw new CommandError(String.Format("The operation couldn't be performed because object '{0}' couldn't be found.", Text(identity)));
            return found;
        }

        public Collection<PSObject> Run(string command, Dictionary<string, object> parameters, bool exchange)
        {
            int dash = command.IndexOf('-');
            string verb = dash < 0 ? "" : command.Substring(0, dash).ToLowerInvariant();
            string noun = command.Substring(dash + 1);
            // Only the verb and noun pairs in this table are known. Exchange has many more
            // cmdlets, and any other one, such as Get-Recipient, is reported here as not
            // recognized even when the snap-in is loaded.
            string[] types = !exchange ? new string[0] : (verb, noun.ToLowerInvariant()) switch
            {
                ("mount" or "dismount", "database") => new[] { "MailboxDatabase", "PublicFolderDatabase" },
                ("suspend" or "resume" or "update" or "add" or "set", "mailboxdatabasecopy") => new[] { "MailboxDatabaseCopyStatus" },
                ("move", "storagegrouppath") => new[] { "StorageGroup" },
                ("get" or "set" or "new" or "remove", _) => Types.Where(t => t.Equals(noun, StringComparison.OrdinalIgnoreCase)).ToArray(),
                _ => new string[0]
            };
            if (types.Length == 0)
                throw new InvalidOperationException(String.Format("The term '{0}' is not recognized as the name of a cmdlet.", command));

            object identity = Get(parameters, "Identity");
            Collection<PSObject> results = new Collection<PSObject>();
            if (verb == "get")
            {
                foreach (Dictionary<string, object> o in Find(types, identity))
                {
                    // ResultSize and IgnoreDefaultScope are accepted but change nothing here,
                    // whereas in Exchange ResultSize caps how many objects come back, 1000 by
                    // default. Every other parameter is treated as a property that the object must
                    // match.
                    if (parameters.All(p => NoFilter.Contains(p.Key, StringComparer.OrdinalIgnoreCase) || Kept(Get(o, p.Key), p.Value)))
                    {
                        Dictionary<string, object> values = new Dictionary<string, object>(o, StringComparer.OrdinalIgnoreCase);
                        values.Remove("Type");
                        if (!parameters.ContainsKey("Status"))
                            values.Remove("Mounted");
                        results.Add(new PSObject(values));
                    }
                }
                return results;
            }

            if (verb == "add")
                parameters = NewCopy(identity, parameters);
            if (verb == "new" || verb == "add")
            {
                object name = Get(parameters, "Name");
                if (objects.Any(o => Equal(o["Type"], types[0]) && Equal(o["Name"], name)))
                    throw new CommandError(String.Format("An object named '{0}' already exists.", Text(name)));
                Dictionary<string, object> created = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["Type"] = types[0], ["Name"] = Property(name) };
                foreach (KeyValuePair<string, object> p in parameters.Where(p => !Equal(p.Key, "Confirm")))
                    created[p.Key] = Property(p.Value);
                objects.Add(created);
            }
            else if (verb == "remove")
            {
                // Objects are removed without any check on what depends on them, while Exchange
                // refuses to remove a mailbox database that still holds mailboxes.
                foreach (Dictionary<string, object> o in Find(types, identity))
                    objects.Remove(o);
            }
            else
            {
                object contentMailbox = Get(parameters, "OverrideContentMailbox");
                if (contentMailbox != null && !objects.Any(o => Equal(o["Type"], "Mailbox") && Matches(o, contentMailbox) && Equal(Get(o, "PublicFolder"), true)))
                    throw new CommandError(String.Format("'{0}' is not a public folder mailbox.", Text(contentMailbox)));
                foreach (Dictionary<string, object> o in Find(types, identity))
                {
                    foreach (KeyValuePair<string, object> p in parameters.Where(p => !NoProperty.Contains(p.Key, StringComparer.OrdinalIgnoreCase)))
                        o[p.Key] = Property(p.Value);
                    if (verb == "mount" || verb == "dismount")
                        o["Mounted"] = verb == "mount";
                    else if (verb == "suspend" || verb == "update" && Equal(Get(parameters, "ManualResume"), true))
                        o["Status"] = "Suspended";
                    else if (verb == "resume" || verb == "update")
                        o["Status"] = "Healthy";
                }
            }
            File.WriteAllText(path, JsonSerializer.Serialize(objects, new JsonSerializerOptions { WriteIndented = true }));
            return results;
        }

        // Get keeps an object whose property equals the parameter, or is one of the list it gives.
        static bool Kept(object property, object filter)
        {
            if (filter is IEnumerable list && !(filter is string))
                return list.Cast<object>().Any(f => Equal(property, f));
            return Equal(property, filter);
        }

        // Add-MailboxDatabaseCopy makes a copy named <database>\<server>; the server must be one of
        // the availability group that holds the database.
        Dictionary<string, object> NewCopy(object identity, Dictionary<string, object> parameters)
        {
            Dictionary<string, object> database = Find(new[] { "MailboxDatabase" }, identity)[0];
            object server = Get(parameters, "MailboxServer");
            if (server != null && !objects.Any(o => Equal(o["Type"], "DatabaseAvailabilityGroup") && Equal(o["Name"], Get(database, "MasterServerOrAvailabilityGroup"))
                && Get(o, "Servers") is List<string> servers && servers.Any(s => Equal(s, server))))
                throw new CommandError(String.Format("Mailbox server '{0}' is not a member of the database availability group of database '{1}'.", Text(server), Text(database["Name"])));
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["Name"] = Text(database["Name"]) + "\\" + Text(server),
                ["Database"] = database["Name"],
                ["MailboxServer"] = server,
                ["Status"] = "Healthy"
            };
        }
    }
}
