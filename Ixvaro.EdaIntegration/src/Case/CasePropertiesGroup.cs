/*
 * Base for groups of case properties that can write their editable values back into a core case
 * properties object.
 */
using IXVARO.Eda;

namespace Ixvaro.EdaIntegration.Case
{
    public abstract class CasePropertiesGroup
    {
        internal abstract void CopyTo(CaseProperties caseProperties);

        internal CasePropertiesGroup()
        {
        }
    }
}
