/*
 * Enumerates data types, from numeric and text kinds to timestamp, boolean and enumerated.
 */
using System;

namespace Welririx.UI.Web.Controls
{
    public enum DataType
    {
        Int,
        Double,
        Decimal,
        String,
        Float,
        Short,
        Timestamp,
        Boolean,
        Enumerated,
        Long
    }
}
