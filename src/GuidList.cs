/*
 * Package and command-set GUIDs; the command set pairs with each menu command ID to form a
 * CommandID.
 */
using System;

namespace ValsaZo.MiviTra
{
    static class GuidList
    {
        public const string MiviTraPkgString    = "5524199d-71d8-49b4-ba23-e1844a3c203a";
        public const string TORTALIXDiffCmdSetString   = "4725f4f8-1086-4e25-90a7-a6f219969377";
        public static readonly Guid TORTALIXDiffCmdSet = new Guid(TORTALIXDiffCmdSetString);
    }
}
