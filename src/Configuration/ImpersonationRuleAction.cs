/*
 * Enumeration of the two outcomes of an impersonation rule: allow or deny.
 */
namespace Telerik.FileManager.Configuration
{
    public enum ImpersonationRuleAction
    {
        Allow = 1,
        Deny = 0
    }
}
