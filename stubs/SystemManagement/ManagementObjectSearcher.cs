// Stand-in for Windows' device query (WMI: System.Management), which is not on this machine;
// under Mono every System.Management call throws NotImplementedException. The programs are
// built against this assembly instead. It has only what Kpcm2ComD2 and Kpcm2ComM2 call, and it
// answers "SELECT * FROM Win32_PNPEntity WHERE ..." queries by evaluating the WHERE clause against
// the serial devices that the unit stand-ins register when they start: the file
// serial-devices.txt in the current folder, one device a line, "DeviceID<TAB>Name", every device
// of the Ports class {4D36E978-E325-11CE-BFC1-08002BE10318}. Anything else answers nothing.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementObjectSearcher : IDisposable
	{
		/// <summary>The registry file of the unit stand-ins.</summary>
		public const string DeviceList = "serial-devices.txt";
		private const string PortsClass = "{4D36E978-E325-11CE-BFC1-08002BE10318}";

		private readonly string m_Query;

		public ManagementObjectSearcher(string scope, string query)
		{
			m_Query = query;
		}

		public ManagementObjectCollection Get()
		{
			List<ManagementObject> found = new List<ManagementObject>();
			Match m = Regex.Match(m_Query, @"^\s*SELECT\s+\*\s+FROM\s+Win32_PNPEntity(\s+WHERE\s+(?<where>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (m.Success && File.Exists(DeviceList))
			{
				foreach (string line in File.ReadAllLines(DeviceList))
				{
					string[] f = line.Split('\t');
					if (f.Length != 2)
					{
						continue;
					}
					ManagementObject device = new ManagementObject();
					device.Properties["DeviceID"] = f[0];
					device.Properties["Name"] = f[1];
					device.Properties["ClassGuid"] = PortsClass;
					if (!m.Groups["where"].Success || Matches(m.Groups["where"].Value, device))
					{
						found.Add(device);
					}
				}
			}
			return new ManagementObjectCollection(found);
		}

		/// <summary>
		/// Conditions "(Property = 'text')" and "(Property LIKE 'pattern')" joined by AND.
		/// </summary>
		private static bool Matches(string where, ManagementObject device)
		{
			const string literal = @"'(?<lit>(?:\\.|[^'\\])*)'";
			Regex condition = new Regex(@"\G\s*\(?\s*(?<prop>\w+)\s*(?<op>=|LIKE)\s*" + literal + @"\s*\)?\s*(AND\s*|$)", RegexOptions.IgnoreCase);
			int pos = 0;
			while (pos < where.Length)
			{
				Match c = condition.Match(where, pos);
				if (!c.Success || c.Length == 0)
				{
					return false;
				}
				pos += c.Length;
				string value = device[c.Groups["prop"].Value] as string;
				string text = Regex.Replace(c.Groups["lit"].Value, @"\\(.)", "$1");
				if (value == null)
				{
					return false;
				}
				if (c.Groups["op"].Value == "=")
				{
					if (!string.Equals(value, text, StringComparison.OrdinalIgnoreCase))
					{
						return false;
					}
				}
				else if (!Like(value, text))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// WQL LIKE: % is any run of characters, _ any one character, case ignored.
		/// </summary>
		private static bool Like(string value, string pattern)
		{
			StringBuilder re = new StringBuilder("^");
			foreach (char ch in pattern)
			{
				re.Append(ch == '%' ? ".*" : ch == '_' ? "." : Regex.Escape(ch.ToString()));
			}
			re.Append("$");
			return Regex.IsMatch(value, re.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		public void Dispose()
		{
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private readonly List<ManagementObject> m_Items;

		internal ManagementObjectCollection(List<ManagementObject> items)
		{
			m_Items = items;
		}

		public IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
	}

	public class ManagementObject
	{
		internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public object this[string propertyName]
		{
			get
			{
				object value;
				return Properties.TryGetValue(propertyName, out value) ? value : null;
			}
		}
	}
}
