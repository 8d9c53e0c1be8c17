using SQLite;
using UnityEngine;

namespace Evrerel.Sky {
    // Row of the SatelliteObject table: model, icon and standard magnitude of an Earth satellite by
    // NORAD id. The model's base rotation is stored as four columns.
    public class SatelliteObject {
        [PrimaryKey]
        public int id { get; set; }
        public string modelTag { get; set; }
        public string icon { get; set; }
        public float magnitude { get; set; }
        public float rotX { get; set; }
        public float rotY { get; set; }
        public float rotZ { get; set; }
        public float rotW { get; set; }

        [Ignore]
        public Quaternion baseRotation {
            get { return new Quaternion(rotX, rotY, rotZ, rotW); }
        }
    }
}
