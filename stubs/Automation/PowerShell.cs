// Stand-in for Windows PowerShell 2.0's hosting API (System.Management.Automation), which can't run
// here: only the members that CMSExchangePS calls. Each command runs against the Exchange
// organization of its runspace (ExchangeOrganization.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public class PowerShell
    {
        string command;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Runspace Runspace { get; set; }
        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddCommand(string cmdlet)
        {
            command = cmdlet;
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            parameters[parameterName.TrimStart('-')] = value;
            return this;
        }

        // A switch given without a value is true.
        public PowerShell AddParameter(string parameterName)
        {
            return AddParameter(parameterName, true);
        }

        // A command's own errors go to Streams.Error and Invoke returns normally; an unknown command
        // or a runspace that is not open throws.
        public Collection<PSObject> Invoke()
        {
            try
            {
                return Runspace.Invoke(command, parameters);
            }
            catch (ExchangeOrganization.CommandError e)
            {
                Streams.Error.Add(new ErrorRecord(e.Message));
                return new Collection<PSObject>();
            }
        }
    }

    public class PSDataStreams
    {
        public Collection<ErrorRecord> Error { get; } = new Collection<ErrorRecord>();
    }

    public class ErrorRecord
    {
        readonly string message;

        public ErrorRecord(string message)
        {
            this.message = message;
        }

        public override string ToString()
        {
            return message;
        }
    }

    public class PSObject
    {
        internal PSObject(IDictionary<string, object> values)
        {
            Properties = new PSPropertyCollection(values);
        }

        public PSPropertyCollection Properties { get; }

        public override string ToString()
        {
            return "@{" + String.Join("; ", Properties.Values.Select(p => p.Key + "=" + ExchangeOrganization.Text(p.Value))) + "}";
        }
    }

    public class PSPropertyCollection
    {
        internal readonly IDictionary<string, object> Values;

        internal PSPropertyCollection(IDictionary<string, object> values)
        {
            Values = values;
        }

        // A property the object doesn't have is null.
        public PSPropertyInfo this[string name]
        {
            get { return Values.ContainsKey(name) ? new PSPropertyInfo { Name = name, Value = Values[name] } : null; }
        }
    }

    public class PSPropertyInfo
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class PSCredential
    {
    }

    public class PSSnapInInfo
    {
    }
}
