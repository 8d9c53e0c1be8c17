using SQLite;

namespace Evrerel.Sky {
    // A galaxy, nebula or cluster; details are in DSOGalaxyInfo, DSONebulaInfo or DSOGlobularInfo by
    // id. name is the asset name ("DSO/Main/<name>"); dimension is the angular size in degrees.
    public class DeepSpaceObject : StaticObject {
        public float dimension { get; set; }
        public float angle { get; set; }
        public float axisX { get; set; }
        public float axisY { get; set; }
        public float axisZ { get; set; }
        public float MinPixelSize { get; set; }

        public override SkyObjectType type {
            get { return SkyObjectType.DSO; }
        }

        public override double targetFov {
            get { return dimension * 3; }
        }
    }
}
