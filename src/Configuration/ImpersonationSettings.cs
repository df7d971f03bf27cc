/*
 * Models the impersonation element of the file manager configuration: the Windows account to run
 * under and an unnamed collection of rules that decide which web users may use it.
 * ImpersonationSettings declares its properties in a static collection and forwards access checks
 * to the rule collection. Each ImpersonationRule validates its users and roles lists once, through
 * EvaluateData, and answers whether a principal matches. Users and Roles are working copies of the
 * configured values, and UpdateUsersRoles writes them back before comparison, serialization or
 * merging, so edits made through them reach the stored configuration.
 */
namespace Telerik.FileManager.Configuration
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.Security.Principal;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// Exposes the username, the password and the rules; the property set is fixed in the static
    /// constructor and shared by every instance through Properties.
    /// </summary>
    public sealed class ImpersonationSettings : ConfigurationElement
    {
        private bool _EveryoneAllowed;

        private static ConfigurationPropertyCollection _properties;
        private static readonly ConfigurationProperty _propRules;

        private static readonly ConfigurationProperty _propUsername;

        private static readonly ConfigurationProperty _propPassword;

        static ImpersonationSettings()
        {
            // A null name with IsDefaultCollection lets rule elements appear directly inside the
            // impersonation element, without a wrapping collection element.
            _propRules = new ConfigurationProperty(null, typeof(ImpersonationRuleCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);
            _propUsername = new ConfigurationProperty("username", typeof(string), null, null, null, ConfigurationPropertyOptions.None);
            _propPassword = new ConfigurationProperty("password", typeof(string), null, null, null, ConfigurationPropertyOptions.None);

            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_propRules);
            _properties.Add(_propUsername);
            _properties.Add(_propPassword);
        }
        
        /// <summary>
        /// Delegates the decision to the rule collection; DefaultProvider calls this only when a
        /// username is configured.
        /// </summary>
        internal bool IsUserAllowed(IPrincipal user)
        {
            return Rules.IsUserAllowed(user);
        }

        /// <summary>
        /// After loading, records whether the first rule allows everyone. Later rules are not
        /// consulted for this flag, and with no rules it stays false.
        /// </summary>
        protected override void PostDeserialize()
        {
            if (Rules.Count > 0)
            {
                _EveryoneAllowed = (Rules[0].Action == ImpersonationRuleAction.Allow) && (Rules[0].Everyone);
            }
        }

        internal bool EveryoneAllowed
        {
            get
            {
                return _EveryoneAllowed;
            }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ImpersonationRuleCollection Rules
        {
            get
            {
                return (ImpersonationRuleCollection)base[_propRules];
            }
        }
        
        [ConfigurationProperty("username")]
        public String Username
        {
            get { return (string)base[_propUsername]; }
            set { base[_propUsername] = value; }
        }
        
        [ConfigurationProperty("password")]
        public String Password
        {
            get { return (string)base[_propPassword]; }
            set { base[_propPassword] = value; }
        }
    }

    /// <summary>
    /// One rule naming users and roles. Its element name follows Action and starts as "allow".
    /// </summary>
    public sealed class ImpersonationRule : ConfigurationElement
    {
        /// <summary>
        /// "*" stands for all users and "?" for unauthenticated users; they are accepted only in
        /// the users list and only as whole entries.
        /// </summary>
        private const string _strAllUsersTag = "*";
        private const string _strAnonUserTag = "?";

        private CommaDelimitedStringCollection _Users;
        private CommaDelimitedStringCollection _Roles;
        private ImpersonationRuleAction _Action;
        private bool _ActionModified;
        internal string _ActionString;
        private bool _Everyone;
        private bool _AllUsersSpecified;
        private bool _AnonUserSpecified;
        private char[] _delimiters;
        private string _ElementName;

        private static ConfigurationPropertyCollection _properties;

        private static readonly ConfigurationProperty _propUsers;
        private static readonly ConfigurationProperty _propRoles;

        /// <summary>
        /// Set once EvaluateData has validated the lists, so later calls skip the work; nothing in
        /// the class clears it.
        /// </summary>
        private bool DataReady;

        private static readonly TypeConverter s_PropConverter;

        /// <summary>
        /// Both list attributes are parsed from comma-separated text by the shared converter.
        /// </summary>
        static ImpersonationRule()
        {
            s_PropConverter = new CommaDelimitedStringCollectionConverter();

            _propUsers = new ConfigurationProperty("users", typeof(CommaDelimitedStringCollection), null, s_PropConverter, null, ConfigurationPropertyOptions.None);
            _propRoles = new ConfigurationProperty("roles", typeof(CommaDelimitedStringCollection), null, s_PropConverter, null, ConfigurationPropertyOptions.None);

            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_propUsers);
            _properties.Add(_propRoles);
        }

        internal ImpersonationRule() 
        {
            _ElementName = "allow";
            _delimiters = new char[] {','};
        }

        /// <summary>
        /// Lower-cases the name with the invariant culture before adding it, while null or empty
        /// values are added unchanged; FindUser ignores case anyway.
        /// </summary>
        internal void AddRole(string role)
        {
            if (!string.IsNullOrEmpty(role))
            {
                role = role.ToLower(CultureInfo.InvariantCulture);
            }

            Roles.Add(role);
        }

        internal void AddUser(string user)
        {
            if (!string.IsNullOrEmpty(user))
            {
                user = user.ToLower(CultureInfo.InvariantCulture);
            }

            Users.Add(user);
        }

        /// <summary>
        /// Two rules are equal when their role lists, user lists and action match, with the lists
        /// compared as text; only this rule's working copies are written back first.
        /// </summary>
        public override bool Equals(object obj)
        {
            ImpersonationRule rule = obj as ImpersonationRule;
            bool areequal = false;
            if (rule != null)
            {
                UpdateUsersRoles();
                areequal = rule.Roles.ToString() == this.Roles.ToString() && rule.Users.ToString() == this.Users.ToString() && rule.Action == this.Action;
            }

            return areequal;
        }

        /// <summary>
        /// Validates the lists once. A user entry longer than one character may not contain "*" or
        /// "?", so "a*" throws, while "*" alone sets the all-users flag and "?" alone sets the
        /// anonymous flag. Any role containing those characters throws, even "*". A rule with
        /// neither users nor roles also throws.
        /// </summary>
        private void EvaluateData()
        {
            if (!DataReady)
            {
                int index;
                if (Users.Count > 0)
                {
                    foreach (string ruleuser in Users)
                    {
                        if (ruleuser.Length > 1)
                        {
                            index =  ruleuser.IndexOfAny(new char[2]{'*', '?'});
                            if (index >= 0)
                            {
                                throw new ConfigurationErrorsException("Rule names cannot contain chars");
                            }
                        }

                        if (ruleuser.Equals(_strAllUsersTag))
                        {
                            _AllUsersSpecified = true;
                        }

                        if (ruleuser.Equals(_strAnonUserTag))
                        {
                            _AnonUserSpecified = true;
                        }
                    }
                }

                if (Roles.Count > 0)
                {
                    foreach (string rolename in Roles)
                    {
                        if (rolename.Length > 0)
                        {
                            index = rolename.IndexOfAny(new char[2] { '*', '?' });
                            if (index >= 0)
                            {
                                throw new ConfigurationErrorsException("Rule names cannot contain chars");
                            }
                        }
                    }
                }

                // Everyone is simply the all-users flag.
                _Everyone = _AllUsersSpecified;

                if (Roles.Count == 0 && Users.Count == 0)
                {
                    throw new ConfigurationErrorsException("Rule must specifies users and or roles");
                }

                DataReady = true;
            }
        }

        /// <summary>
        /// An exact comparison against Identity.Name that ignores case, with no wildcard matching.
        /// </summary>
        private bool FindUser(StringCollection users, string principal)
        {
            foreach (String user in users)
            {
                if (string.Equals(user, principal, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The shift-and-add multiplies the roles hash by 33 before the XOR with the users hash.
        /// Action is left out, so rules that differ only in action share a hash, which stays
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            string roles = Roles.ToString();
            string users = Users.ToString();

            if (roles == null)
            {
                roles = string.Empty;
            }

            if (users == null)
            {
                users = string.Empty;
            }

            return ((roles.GetHashCode() << 5) + roles.GetHashCode()) ^ users.GetHashCode();
        }

        /// <summary>
        /// Writes back edited copies first, then reports a change if the action, the element or
        /// either list was modified. UpdateUsersRoles reads both properties, which also makes sure
        /// _Users and _Roles are populated before they are used here.
        /// </summary>
        protected override bool IsModified()
        {
            UpdateUsersRoles();
            if (!_ActionModified &&
               !base.IsModified() &&
               !_Users.IsModified &&
               !_Roles.IsModified)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns on the first role the principal is in, as reported by IPrincipal.IsInRole.
        /// </summary>
        private bool IsTheUserInAnyRole(StringCollection roles, IPrincipal principal)
        {
            foreach (string rolename in roles)
            {
                if (principal.IsInRole(rolename))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 1 when an allow rule matches, -1 when a deny rule matches, and 0 when the rule
        /// does not apply, leaving the combination of rules to the caller. Checks run from broadest
        /// to narrowest: all users, anonymous if unauthenticated, an exact user name, then any
        /// role. For example, a deny rule with users "?" returns -1 for an anonymous request and 0
        /// for a signed-in one.
        /// </summary>
        internal int IsUserAllowed(IPrincipal user)
        {
            EvaluateData();

            int retvalue = (this.Action == ImpersonationRuleAction.Allow) ? 1 : -1;

            if (_Everyone)
            {
                return retvalue;
            }
            if (_AllUsersSpecified)
            {
                return retvalue;
            }
            if (_AnonUserSpecified && !user.Identity.IsAuthenticated)
            {
                return retvalue;
            }

            StringCollection users = Users;
            StringCollection roles = Roles;
            if (users.Count > 0)
            {
                if (FindUser(users, user.Identity.Name))
                {
                    return retvalue;
                }
            }
            if (roles.Count > 0)
            {
                if (IsTheUserInAnyRole(roles, user))
                {
                    return retvalue;
                }
            }

            return 0;
        }

        /// <summary>
        /// Validation runs as soon as the element is read, so a malformed rule fails while the
        /// configuration is loading.
        /// </summary>
        protected override void PostDeserialize()
        {
            EvaluateData();
        }

        protected override void PreSerialize(XmlWriter writer)
        {
            EvaluateData();
        }

        /// <summary>
        /// The parent's edited copies are written back before its values are inherited, and
        /// EvaluateData is called afterwards.
        /// </summary>
        protected override void Reset(ConfigurationElement parentElement)
        {
            ImpersonationRule parentRule = parentElement as ImpersonationRule;
            if (parentRule != null)
            {
                parentRule.UpdateUsersRoles();
            }

            base.Reset(parentElement);
            EvaluateData();
        }

        protected override void ResetModified()
        {
            _ActionModified = false;
            base.ResetModified();
        }

        /// <summary>
        /// A first call with a null writer asks the base whether anything would be written; if not,
        /// no element is emitted. Otherwise the attributes are wrapped in an element named after
        /// the action.
        /// </summary>
        protected override bool SerializeElement(XmlWriter writer, bool serializeCollectionKey)
        {
            bool result = false;
            UpdateUsersRoles();

            if (!base.SerializeElement(null, false))
            {
                return result;
            }
            
            if (writer != null)
            {
                writer.WriteStartElement(_ElementName);
                result |= base.SerializeElement(writer, false);
                writer.WriteEndElement();

                return result;
            }
            else
            {
                return (result |= base.SerializeElement(writer, false));
            }
        }

        /// <summary>
        /// Both working lists are frozen along with the element.
        /// </summary>
        protected override void SetReadOnly()
        {
            ((CommaDelimitedStringCollection)Users).SetReadOnly();
            ((CommaDelimitedStringCollection)Roles).SetReadOnly();
            base.SetReadOnly();
        }

        /// <summary>
        /// Both rules write back their edited lists so that the unmerge compares current values.
        /// </summary>
        protected override void Unmerge(ConfigurationElement sourceElement, ConfigurationElement parentElement, ConfigurationSaveMode saveMode)
        {
            ImpersonationRule parentRule = parentElement as ImpersonationRule;
            ImpersonationRule sourceRule = sourceElement as ImpersonationRule;
            
            if (parentRule != null)
            {
                parentRule.UpdateUsersRoles();
            }
            if (sourceRule != null)
            {
                sourceRule.UpdateUsersRoles();
            }
            base.Unmerge(sourceElement, parentElement, saveMode);
        }

        /// <summary>
        /// Copies edited working lists back into the stored property values; untouched lists stay
        /// as they were loaded.
        /// </summary>
        private void UpdateUsersRoles()
        {
            CommaDelimitedStringCollection roles = (CommaDelimitedStringCollection)Roles;
            CommaDelimitedStringCollection users = (CommaDelimitedStringCollection)Users;
            if (roles.IsModified)
            {
                base[_propRoles] = roles;
            }
            if (users.IsModified)
            {
                base[_propUsers] = users;
            }
        }
        
        internal bool Everyone
        {
            get
            {
                return _Everyone;
            }
        }

        /// <summary>
        /// Validates first, so reading this property can throw for a malformed rule.
        /// </summary>
        internal bool IncludesAnonymous
        {
            get
            {
                EvaluateData();
                return _AnonUserSpecified;
            }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        /// <summary>
        /// The first read clones the stored attribute, or starts an empty list if none was
        /// configured. Later reads return the same working copy, so edits stay local until
        /// UpdateUsersRoles runs. Users behaves the same way.
        /// </summary>
        [ConfigurationProperty("roles")]
        [TypeConverter(typeof(CommaDelimitedStringCollectionConverter))]
        public StringCollection Roles
        {
            get
            {
                if (_Roles == null)
                {
                    CommaDelimitedStringCollection attrib = (CommaDelimitedStringCollection) base[_propRoles];
                    if (attrib == null)
                    {
                        _Roles = new CommaDelimitedStringCollection();
                    }
                    else
                    {
                        _Roles = attrib.Clone();
                    }
                }

                return _Roles;
            }
        }

        [TypeConverter(typeof(CommaDelimitedStringCollectionConverter))]
        [ConfigurationProperty("users")]
        public StringCollection Users
        {
            get
            {
                if (_Users == null)
                {
                    CommaDelimitedStringCollection attrib = (CommaDelimitedStringCollection)base[_propUsers];
                    if (attrib == null)
                    {
                        _Users = new CommaDelimitedStringCollection();
                    }
                    else
                    {
                        _Users = attrib.Clone();
                    }
                }

                return _Users;
            }
        }

        public ImpersonationRuleAction Action
        {
            get
            {
                return _Action;
            }
            
            // Changing the action also changes the element name written on save; Allow, for
            // example, gives "allow".
            set
            {
                _ElementName = value.ToString().ToLower(CultureInfo.InvariantCulture);
                _Action = value;
                _ActionString = _Action.ToString();
                _ActionModified = true;
            }
        }
    }
}
