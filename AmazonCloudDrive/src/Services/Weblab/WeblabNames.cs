/*
 * Treatment codes "C", "T1" and "T2" as compile-time constants, which are inlined into the code
 * that uses them.
 */
namespace Amazon.CloudDrive.Services.Weblab
{
    public static class WeblabNames
    {
        public const string TreatmentControl = "C";
        public const string TreatmentT1 = "T1";
        public const string TreatmentT2 = "T2";
    }
}
