/*
 * Data status with one member, Normal at 0, which is also the default.
 */
namespace GALRALIX.Lib.Ctrl.Graphic.Data
{
    public enum DSGVModelDataStatus
    {
        Normal = 0,
    }
}
