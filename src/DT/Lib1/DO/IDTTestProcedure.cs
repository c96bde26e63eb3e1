/*
 * Describes a test procedure with read-only timing, naming and graph colour. GetItems returns
 * further procedures of the same interface, so procedures can nest to any depth.
 */
using System;
using System.Collections.Generic;
using DSDT = GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Drawing;

namespace GALRALIX.DT.Lib1.DO
{
    public interface IDTTestProcedure
    {
        IList<IDTTestProcedure> GetItems();
        bool ReadOnly { get; }
        int Status { get; }
        int Type { get; }
        double ADuration { get; }
        double AStartTime { get; }
        string Title { get; }
        string Name { get; }
        string Code { get; }
        DSColor GraphColor { get; }
    }
}
