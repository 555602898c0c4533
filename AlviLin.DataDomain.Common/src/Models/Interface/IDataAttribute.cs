/*
 * Declares a named attribute whose type and value are both held as strings.
 */
using System;

namespace AlviLin.DataDomain.Common.Models.Interface
{
    public interface IDataAttribute
    {
        string Name { get; set; }
        string Type { get; set; }
        string Value { get; set; }
    }
}
