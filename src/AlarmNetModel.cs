/*
 * Enumerations for alarm firing comparisons, operand kinds, importance levels and algorithm types,
 * with no logic attached.
 */
namespace TallaNix
{
    public enum AlarmFireOperationType
    {
        More,
        Less

    }

    public enum AlarmFireOperandType
    {
        Value,
        Expression,
        TitAdr,
        Zonal
    }

    /// <summary>
    /// Declaration order gives values 0 to 3, so Info is lowest and Emergency highest numerically.
    /// </summary>
    public enum AlarmImportance
    {
        Info,
        Warn2,
        Warn1,
        Emergency

    }
    public enum AlarmAlgType
    {
        Avg,
        FilterI, 
        StableOn, 
        StableOnOff
    }
}
