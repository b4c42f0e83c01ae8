/*
 * Pairs a code-validity flag with a module mode; an unset value is false and MAIN.
 */
namespace Entities
{
    public struct VPModus {
            public bool ValidCode;
            public ModuleMode Modus;
    }
}
