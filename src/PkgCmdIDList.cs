/*
 * Numeric menu command IDs, cast to int and paired with the command-set GUID when the package
 * registers its handlers.
 */
namespace ValsaZo.MiviTra
{
    static class PkgCmdIDList
    {
        public const uint ToolsMenuDiffCommand      = 0x100;
        public const uint SolutionItemDiffCommand   = 0x102;
        public const uint SolutionMultiItemDiffCommand = 0x104;
        public const uint CodeEditorDiffCommand = 0x106;
        public const uint XamlEditorDiffCommand = 0x108;
    };
}
