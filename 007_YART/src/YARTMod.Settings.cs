/*
 * Gives the mod class a settings field that only a constructor can assign.
 */
namespace YART
{
    public partial class YARTMod
    {
        private readonly YARTModSettings _settings;
    }
}
