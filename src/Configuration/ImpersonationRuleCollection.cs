/*
 * The rules of the impersonation element: <allow users=".." roles=".."/> and <deny .../> elements,
 * written directly inside it. The element name sets each rule's Action. IsUserAllowed asks the
 * rules in order and the first one that applies decides; when none applies the answer is no.
 */
namespace Telerik.FileManager.Configuration
{
    using System.Configuration;
    using System.Security.Principal;

    [ConfigurationCollection(typeof(ImpersonationRule), AddItemName = "allow,deny", CollectionType = ConfigurationElementCollectionType.BasicMapAlternate)]
    public sealed class ImpersonationRuleCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMapAlternate; }
        }

        protected override string ElementName
        {
            get { return string.Empty; }
        }

        public ImpersonationRule this[int index]
        {
            get { return (ImpersonationRule)BaseGet(index); }
        }

        protected override bool IsElementName(string elementname)
        {
            return elementname == "allow" || elementname == "deny";
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ImpersonationRule();
        }

        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            ImpersonationRule rule = new ImpersonationRule();
            rule.Action = elementName == "allow" ? ImpersonationRuleAction.Allow : ImpersonationRuleAction.Deny;
            return rule;
        }

        /// <summary>
        /// A rule is its own key: rules are told apart by their users, roles and action.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return element;
        }

        internal bool IsUserAllowed(IPrincipal user)
        {
            for (int i = 0; i < Count; i++)
            {
                int result = this[i].IsUserAllowed(user);
                if (result != 0)
                {
                    return result > 0;
                }
            }

            return false;
        }
    }
}
