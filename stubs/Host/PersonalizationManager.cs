// Stand-in for the CMS host's personalization store: global values kept in memory for the
// application, with the caller's default when none is stored.
namespace Telerik.Personalization
{
    using System.Collections.Generic;

    public class PersonalizationManager
    {
        private static readonly PersonalizationManager defaultInstance = new PersonalizationManager();
        private readonly Dictionary<string, object> globalValues = new Dictionary<string, object>();

        public static PersonalizationManager DefaultInstance
        {
            get { return defaultInstance; }
        }

        public T GetGlobalValue<T>(string key, T defaultValue)
        {
            lock (this.globalValues)
            {
                object value;
                return this.globalValues.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
            }
        }

        public void SetGlobalValue<T>(string key, T value)
        {
            lock (this.globalValues)
            {
                this.globalValues[key] = value;
            }
        }
    }
}
