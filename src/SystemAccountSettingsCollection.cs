using System.Configuration;

namespace Telerik.FileManager
{
	[ConfigurationCollection(typeof(SystemAccountSettings))]
	public sealed class SystemAccountSettingsCollection : ConfigurationElementCollection
	{
		public SystemAccountSettingsCollection()
		{
		}

		/// <summary>
		/// The Indexer allows access to collection members by their
		/// index taking advantage of collection base.
		/// </summary>
		public SystemAccountSettings this[int index]
		{
			get
			{
				return (SystemAccountSettings)BaseGet(index);
			}
			set
			{
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}

		/// <summary>
		/// The Indexer allows the collection items to be accessed by the Name property.
		/// </summary>
		public SystemAccountSettings this[string key]
		{
			get
			{
				return (SystemAccountSettings)BaseGet(key);
			}
		}

		/// <summary>
		/// Adds the specified element to the collection 
		/// </summary>
		public void Add(SystemAccountSettings systemAccountSettings)
		{
			BaseAdd(systemAccountSettings);
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			BaseClear();
		}

		/// <summary>
		/// Creates a new "SystemAccountSettings" instance for the current SystemAccountSettingsCollection.
		/// </summary>
		protected override ConfigurationElement CreateNewElement()
		{
			return new SystemAccountSettings();
		}

		/// <summary>
		/// Retrieves the key for the specified element.  In this case the key is the Name.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((SystemAccountSettings)element).Name;
		}

		/// <summary>
		/// Removes the item with the specified key from the collection.
		/// </summary>
		public void Remove(string name)
		{
			BaseRemove(name);
		}
	}
}
