namespace AlviLin.DataDomain.Common.Enums
{
    /// <summary>
    /// How a job query rule compares its values: as numbers or as dates.
    /// </summary>
    public enum QueryValueType
    {
        Number,
        Date
    }
}
