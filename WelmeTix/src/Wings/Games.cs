/*
 * Identifies the detected game; None means no game was recognized.
 */
namespace Wings
{
    public enum Games
    {
        None,
        Falcon_BMS,
        War_Thunder_Aviation,
        Aerofly_FS_2,
        IL_2_Great_Battles,
        Condor_2
    }
}
