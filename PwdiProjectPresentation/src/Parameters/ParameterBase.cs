/*
 * A named parameter whose expression wraps its name in '$', so a parameter named Width gives
 * "$Width$".
 */
using PwdiProject;

namespace PwdiProjectPresentation.Parameters
{
    public class ParameterBase : NamedObject
    {
        public virtual string Expression { get { return EncloseSymbol + Name + EncloseSymbol; } }

        public const char EncloseSymbol = '$';
    }
}
