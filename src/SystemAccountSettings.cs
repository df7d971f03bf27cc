/*
 * A configuration element holding a name, username and password, each read from and written to the
 * attribute of the same name through the element indexer; the settings collection keys these
 * elements by Name.
 */
using System.Configuration;

namespace Telerik.FileManager
{
	public sealed class SystemAccountSettings : ConfigurationElement
	{
		public SystemAccountSettings()
		{
		}

		[ConfigurationProperty("name")]
		public string Name
		{
			get { return (string)this[ "name" ]; }
			set { this[ "name" ] = value; }
		}

		[ConfigurationProperty("username")]
		public string Username
		{
			get { return (string)this[ "username" ]; }
			set { this[ "username" ] = value; }
		}

		[ConfigurationProperty("password")]
		public string Password
		{
			get { return ((string)this[ "password" ]); }
			set { this[ "password" ] = value; }
		}
	}
}
