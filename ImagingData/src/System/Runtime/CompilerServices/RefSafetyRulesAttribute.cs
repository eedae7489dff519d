/*
 * Declares a module-level attribute, allowed once and not inherited, that stores an integer
 * version.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
sealed partial class RefSafetyRulesAttribute : Attribute
{
    public RefSafetyRulesAttribute(int version) : base()
    {
        this.Version = version;
    }
}
