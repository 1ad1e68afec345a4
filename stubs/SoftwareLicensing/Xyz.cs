// Stand-in for the licensing library's limits (Xyz): points, users and features allowed by the licences that validate.
using SoftwareLicensing;

namespace IxbeVex
{
    public class Xyz
    {
        public static Xyz Instance { get; } = new Xyz();

        public List<LicenseInfoBase> LicenseInfoList { get; set; } = new List<LicenseInfoBase>();

        // Only licences that validate count, whatever the list holds.
        IEnumerable<LicenseInfoBase> Valid() => (LicenseInfoList ?? new List<LicenseInfoBase>()).Where(l => l != null && l.Validate());

        public int GetValidMaxPoint() => Valid().Sum(l => l.MaxPoint);
        public int GetValidMaxUser() => Valid().Sum(l => l.MaxUser);
        public bool IsTransmitterOK() => Valid().Any(l => l.Transmitter);
        public bool IsCollectorOK() => Valid().Any(l => l.Collector);
        public bool IsGateWayOK() => Valid().Any(l => l.GateWay);
    }
}
